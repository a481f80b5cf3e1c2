using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaFen
{
    public partial class App : Application
    {
        public App()
        {
            // Loads the resources declared in App.xaml before any page uses them.
            InitializeComponent();
        }
       
    }
}
