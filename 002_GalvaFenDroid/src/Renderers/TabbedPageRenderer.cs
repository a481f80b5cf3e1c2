/*
 * Replaces the default AppCompat renderer for every TabbedPage so that bottom tab bar icons get a
 * fixed size. After the base renderer has handled an element change or any property change, the
 * whole native view tree under the renderer is walked. Each BottomNavigationView found there has
 * every ImageView inside it set to 38 by 35 dp, converted to pixels with the display density.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.ComponentModel;
using Android.Runtime;
using GalvaFen.Droid.Renderers;
using Google.Android.Material.BottomNavigation;
using Xamarin.Forms;
using View = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;

[assembly: ExportRenderer(typeof(TabbedPage), typeof(TabbedPageRenderer))]
namespace GalvaFen.Droid.Renderers
{
    public partial class TabbedPageRenderer : Xamarin.Forms.Platform.Android.AppCompat.TabbedPageRenderer
    {
        /// <summary>
        /// Multiplied by the display density and truncated: density 2.0 gives 76 by 70 px, density
        /// 2.625 gives 99.75 and 91.875, cast to 99 by 91 px.
        /// </summary>
        private const double DesiredIconWidthInDP = 38;
        private const double DesiredIconHeightInDP = 35;

        /// <summary>
        /// Depth-first walk returning the parent first and then each descendant in child order; a
        /// view that is not a ViewGroup yields a one-element list.
        /// </summary>
        private List<View> GetChildsFromView(View parent)
        {
            List<View> childs = new List<View>() { parent };
            if (parent is ViewGroup parentGroup)
            {
                for (var i = 0; i < parentGroup.ChildCount; i++)
                {
                    var child = parentGroup.GetChildAt(i);
                    var subChilds = GetChildsFromView(child);
                    childs.AddRange(subChilds);
                }
            }

            return childs;
        }

        /// <summary>
        /// Gives every icon in the bottom tab bar the desired size in pixels.
        /// </summary>
        private void ArrangeTabbar()
        {
            var density = Context.Resources.DisplayMetrics.Density;
            foreach (var view in GetChildsFromView(this))
            {
                if (!(view is BottomNavigationView tabbar))
                    continue;

                foreach (var child in GetChildsFromView(tabbar))
                {
                    // Applies to every ImageView in the bar, not only tab icons; the existing
                    // layout parameters are changed in place, and RequestLayout makes the new size
                    // take effect.
                    if (child is ImageView icon)
                    {
                        icon.LayoutParameters.Width = (int)(DesiredIconWidthInDP * density);
                        icon.LayoutParameters.Height = (int)(DesiredIconHeightInDP * density);
                        icon.RequestLayout();
                    }
                }
            }
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);
            ArrangeTabbar();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Repeats the full tree walk after every property change, so the new size is set again
            // however often the page changes.
            ArrangeTabbar();
        }

        public TabbedPageRenderer(Context context) : base(context)
        {
        }
    }
}
