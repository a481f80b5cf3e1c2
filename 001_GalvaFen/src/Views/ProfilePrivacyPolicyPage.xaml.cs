/*
 * Shows the GRPD legal content as HTML each time the page appears. OnAppearing starts LoadItem on
 * a background task, and LoadItem fetches the content and hands it to ApplyItem on the main
 * thread.
 */
using GalvaFen.Models;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePrivacyPolicyPage : ContentPage
    {
        private async void LoadItem() 
        {
            //Obtem o conteudo legal
            LegalContentModel item = await LegalContentModel.GetLegalContentModelAsync(LegalContentModel.LegalEnum.GRPD);

            //Coloca o conteudo na página
            Device.BeginInvokeOnMainThread(() =>
            {
                ApplyItem(item);
            });
        }

        /// <summary>
        /// A null model gives a source with null Html.
        /// </summary>
        private void ApplyItem(LegalContentModel model) 
        {
            //Coloca o item na página
            LabelContent.Source = new HtmlWebViewSource
            {
                Html = model?.Content
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //Com.thread para executar as tarefas em parralelo
            _ = Task.Run(LoadItem);
        }

        public ProfilePrivacyPolicyPage()
        {
            InitializeComponent();
        }
    }
}
