/*
 * Builds the root tabbed page with Android tabs at the bottom, optionally opening the fourth tab
 * when GoToNotification is true.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace GalvaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootPage : Extensions.TabbedPage
    {
        public RootPage(bool GoToNotification = false)
        {
            InitializeComponent();

            this.On<Xamarin.Forms.PlatformConfiguration.Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);

            if (GoToNotification)
            {
                // Index 3 is the fourth tab loaded by InitializeComponent, so the page needs at
                // least four children or this throws.
                this.CurrentPage = this.Children[3];
            }
        }
    }
}
