/*
 * Each time the page appears, it fetches the GRPD legal text on a background task and shows it in
 * a label, moving the label update back to the UI thread.
 */
using GalvaFen.Models;

using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileGRPDPage : ContentPage
    {
        async void LoadItem()
        {
            var item = await LegalContentModel.GetLegalContentModelAsync(LegalContentModel.LegalEnum.GRPD);

            // LoadItem runs through Task.Run, so this may continue off the UI thread, and the
            // label must be set on the main thread.
            Device.BeginInvokeOnMainThread(() => ApplyItem(item));

        }

        void ApplyItem(LegalContentModel model)
        {
            LabelContent.Text = model.Content;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            
            // Runs on every appearance, so the text is fetched again each time.
            Task.Run(LoadItem);
        }

        public ProfileGRPDPage()
        {
            InitializeComponent();
        }
    }
}
