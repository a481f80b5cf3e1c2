/*
 * Subclass of the Forms TabbedPage that adds no behavior of its own.
 */
using Xamarin.Forms;

namespace GalvaFen.Extensions
{
    public class TabbedPage : Xamarin.Forms.TabbedPage
    {
        public TabbedPage()
        {
        }
    }
}
