/*
 * Shows the usage-terms legal text in a web view: each time the page appears, a background task
 * fetches the content, then the main thread wraps it as HTML for LabelContent.
 */
using GalvaFen.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileUsageTermsPage : ContentPage
    {
        private async void LoadItem()
        {
            var usageTerms = await LegalContentModel.GetLegalContentModelAsync(LegalContentModel.LegalEnum.UsageTerms);
            // LoadItem runs via Task.Run, so the control update is marshalled back to the UI
            // thread.
            Device.BeginInvokeOnMainThread(() => { ApplyItem(usageTerms); });
        }
        
        private void ApplyItem(LegalContentModel model)
        {
            // A null model yields null HTML rather than throwing.
            LabelContent.Source = new HtmlWebViewSource { Html = model?.Content };

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            System.Threading.Tasks.Task.Run(LoadItem);
        }

        public ProfileUsageTermsPage()
        {
            BindingContext = this;
            InitializeComponent();

        }
    }
}
