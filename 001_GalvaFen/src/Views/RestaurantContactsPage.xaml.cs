/*
 * Shows a restaurant's contact details and a map of its location. The model passed to the
 * constructor is stored as the BindingContext, and Model reads it back from there. After the XAML
 * loads, the map centres on a 250 m radius around the location. Each time the page appears, map
 * scrolling, zooming and user display are switched off. Tap handlers open directions, the website,
 * a chat link, the phone dialer or the booking URL.
 */
using System;
using System.Threading.Tasks;
using GalvaFen.Models;
using GalvaFen.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using TapGestureRecognizer = Xamarin.Forms.TapGestureRecognizer;

namespace GalvaFen.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RestaurantContactsPage : ContentPage {
		public RestaurantContactsPage (RestaurantModel model) {
			Model = model;

			InitializeComponent ();
			// Must follow InitializeComponent, because MapLocation only exists after that call,
			// and needs Model already set.
			SetMapLocation ();
		}

		private const double RadiusDistanceInMeters = 250;

		public RestaurantModel Model {
			get => BindingContext as RestaurantModel;
			private set => BindingContext = value;
		}

		private void SetMapLocation ( ) {
			var location = Model.Location;
			// Without a location, the map keeps its default region.
			if (location is null) {
				return;
			}

			var position = new Position (location.Latitude, location.Longitude);
			var distance = new Distance (RadiusDistanceInMeters);
			var span = MapSpan.FromCenterAndRadius (position, distance);

			MapLocation.MoveToRegion (span);
		}

		private void DisableMap ( ) {
			// The 25 ms wait runs on a pool thread so the UI thread stays free, and the map
			// changes are then sent back to the main thread.
			Task.Run (( ) => {
				Task.Delay (25).Wait ();

				Device.BeginInvokeOnMainThread (( ) => {
					MapLocation.HasScrollEnabled = false;
					MapLocation.HasZoomEnabled = false;
					MapLocation.IsShowingUser = false;
				});
			});
		}

		private void DirectionsImageButtonClickedEvent (object sender, EventArgs e) {
			var location = Model.Location;
			if (location is null) {
				return;
			}

			var options = new MapLaunchOptions {
				Name = Model.Name,
				NavigationMode = NavigationMode.Driving
			};
			// The returned task is discarded, so the handler returns without waiting for the maps
			// app.
			_ = location.OpenMapsAsync (options);
		}

		protected override void OnAppearing ( ) {
			base.OnAppearing ();

			DisableMap ();
		}

		private void TapGestureRecognizer_Tapped (object sender, EventArgs e) {
			try {
				_ = Browser.OpenAsync (Model.Site);
			} catch {
			}
		}

		private void TapGestureRecognizer_Tapped_1 (object sender, EventArgs e) {
			try {
                _ = Launcher.TryOpenAsync($"https://wa.me/+351{Model.CellPhoneNumber}");
            } catch {
			}
		}

		private void TapGestureRecognizer_Tapped_2 ( object sender, EventArgs e ) {
			try {
				PhoneDialer.Open (Model.PhoneNumber);
			} catch {
			}
		}

		private void TapGestureRecognizer_Tapped_3 ( object sender, EventArgs e ) {
			try {
				Browser.OpenAsync (Model.UrlBooking);
            } catch {
            }
		}
	}
}
