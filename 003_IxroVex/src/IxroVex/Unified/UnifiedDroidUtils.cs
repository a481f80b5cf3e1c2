/*
 * Static helpers for an Android app that write timestamped log entries, convert between pixels and
 * density-independent units, build and show alert dialogs, read the device location, and load
 * remote images into views. Much of it shares state. Screen metrics cached by
 * InitializeScreenUtils feed the unit conversions, the image request sizes and the default corner
 * radius of RoundedTransformation, so that call should come first; until then these use their
 * fallbacks. Dialogs flow from a DialogOptions object through BuildDialog to ShowDialog. The
 * location permission request completes through HandlePermissionRequestResult and the
 * LocationPermissionGranted event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using FFImageLoading;
using FFImageLoading.Transformations;
using FFImageLoading.Views;
using FFImageLoading.Work;
using Uri = Android.Net.Uri;

namespace IxroVex.Unified
{
    /// <summary>
    /// Contains utilities that make writing Xamarin Forms .NET Droid applications a little bit easier
    /// </summary>
    [Obsolete]
    public static class UnifiedDroidUtils
    {
        #region Constants
        /// <summary>
        /// Request code passed to the permission request and matched in
        /// HandlePermissionRequestResult, so that results for other requests are ignored.
        /// </summary>
        public const int LocationRequestCode = 32000;
        #endregion

        #region Logging
        /// <summary>
        /// Tags all logs made using this utility for easy filtering and recognition
        /// </summary>
        public static string LogTag { get; set; } = "DroidApp";

        /// <summary>
        /// Static flag, so the init banner is written once per process, before the first message
        /// logged through any of the log methods.
        /// </summary>
        private static bool IsFirstLine { get; set; } = true;

        /// <summary>
        /// Prefixes a message with the local time as hours:minutes:seconds.milliseconds. On the
        /// first call it logs a banner first, so that banner appears above the first real message.
        /// </summary>
        private static string FormatLogMessage(string message)
        {
            if (IsFirstLine)
            {
                // Cleared before the banner is logged, because LogDebug calls back into this
                // method; clearing it afterwards would recurse without end.
                IsFirstLine = false;
                LogDebug("\n\n\n - = I N I T = -\n\n");
            }
            // For example, "Loaded" at 14:03:07.250 becomes "14:03:07.250 Loaded".
            return $"{DateTime.Now.ToString("HH:mm:ss.fff")} {message}";
        }

        /// <summary>
        /// Formats with string.Format before logging, so braces in the message must match args, or
        /// string.Format throws a FormatException.
        /// </summary>
        public static void LogVerbose(string message, params object[] args) =>
            LogVerbose(string.Format(message, args));

        public static void LogVerbose(string message) =>
            Android.Util.Log.Verbose(LogTag, FormatLogMessage(message));

        public static void LogDebug(string message, params object[] args) =>
            LogDebug(string.Format(message, args));

        public static void LogDebug(string message) =>
            Android.Util.Log.Debug(LogTag, FormatLogMessage(message));

        public static void LogInformation(string message, params object[] args) =>
            LogInformation(string.Format(message, args));

        public static void LogInformation(string message) =>
            Android.Util.Log.Info(LogTag, FormatLogMessage(message));

        public static void LogError(string message, params object[] args) =>
            LogError(string.Format(message, args));

        public static void LogError(string message) =>
            Android.Util.Log.Error(LogTag, FormatLogMessage(message));

        /// <summary>
        /// Logs an exception as a block of lines: type and optional context, message, source and a
        /// stack trace trimmed to frames that contain one of two namespace prefixes. With wtf set,
        /// it logs through Log.Wtf instead of Log.Error.
        /// </summary>
        public static void LogException(Exception exception, string message = null, bool wtf = false)
        {
            var tab = "   ";

            var stackTrace = "";
            // A StackTrace is null for an exception that was created but never thrown; the trace
            // line is then left empty.
            if (exception.StackTrace != null)
            {
                // Keeps only matching frames, then splits each "] in file" part onto its own
                // tab-indented line, so file locations sit under their method. The leading newline
                // makes the first element empty.
                stackTrace = "\n" + string.Join("\n",
                    exception.StackTrace.Split('\n')
                        .Where(frame => frame.Contains("at IxroVex") || frame.Contains(" at RestaurantApp"))
                        .ToList()).Replace("] in ", "]\n\t   ");

                // Indents every line after the first. That first element is the empty string
                // produced by the leading newline.
                var stackLines = stackTrace.Split('\n').ToList();
                for (var i = 0; i < stackLines.Count; i++)
                {
                    var line = stackLines[i].Trim();
                    if (i > 0)
                    {
                        // A trimmed line that does not begin with "at" is a continuation, such as
                        // a file location, so it gets a second indent beneath its frame.
                        if (!line.Contains("at") || (line.IndexOf("at") > 0))
                        {
                            line = tab + line;
                        }
                        line = tab + line;
                    }
                    stackLines[i] = line;
                }
                stackTrace = string.Join("\n", stackLines);
            }

            // Lines are joined with the platform newline. The final empty element adds a trailing
            // line break after the stack trace.
            var exceptionMessage = string.Join(Environment.NewLine, new[]
            {
                exception.GetType().Name + " thrown" + (string.IsNullOrWhiteSpace(message) ? "" : ", " + message),
                "Message    : " + exception.Message,
                "Source     : " + exception.Source,
                "Stack trace: " + stackTrace,
                ""
            });

            if (!wtf)
            {
                Android.Util.Log.Error(LogTag, FormatLogMessage(exceptionMessage));
            }
            else
            {
                Android.Util.Log.Wtf(LogTag, FormatLogMessage(exceptionMessage));
            }
        }
        #endregion

        #region Screen helpers

        /// <summary>
        /// Null until InitializeScreenUtils runs. The derived sizes and conversions below check for
        /// that.
        /// </summary>
        public static double? ScreenDensity { get; private set; }
        public static double? ScreenDensityDPI { get; private set; }

        /// <summary>
        /// The width of the screen in pixels
        /// </summary>
        public static int? ScreenFullWidth { get; private set; }

        /// <summary>
        /// The height of the screen in pixels
        /// </summary>
        public static int? ScreenFullHeight { get; private set; }

        /// <summary>
        /// Width in density-independent units. Truncated, so 1080 px at density 2.625 gives 411.4,
        /// which becomes 411. Null until the metrics are initialized.
        /// </summary>
        public static int? ScreenWidth =>
            ScreenFullWidth == null || ScreenDensity == null
                ? null
                : (int?)(ScreenFullWidth / ScreenDensity);

        public static int? ScreenHeight =>
            ScreenFullHeight == null || ScreenDensity == null
                ? null
                : (int?)(ScreenFullHeight / ScreenDensity);

        /// <summary>
        /// Fetches and caches screen display metrics
        /// </summary>
        public static void InitializeScreenUtils(DisplayMetrics displayMetrics)
        {
            ScreenDensity = displayMetrics.Density;
            ScreenDensityDPI = (int)displayMetrics.DensityDpi;
            ScreenFullWidth = displayMetrics.WidthPixels;
            ScreenFullHeight = displayMetrics.HeightPixels;
        }

        /// <summary>
        /// Multiplies by the cached density, so 10 dp at density 3.0 is 30 px. Returns NaN before
        /// InitializeScreenUtils has run, because the nullable product is then null.
        /// </summary>
        public static double GetPixels(double dps) => ((dps * ScreenDensity) ?? double.NaN);

        /// <summary>
        /// The inverse of GetPixels: 30 px at density 3.0 is 10 dp. This is also NaN when the
        /// density is unknown.
        /// </summary>
        public static double GetDps(double pixels) => ((pixels / ScreenDensity) ?? double.NaN);

        #endregion

        #region Dialog and alert helpers
        /// <summary>
        /// Holds everything BuildDialog reads. Each text can be given directly or by resource id,
        /// and a directly set value takes precedence.
        /// </summary>
        public class DialogOptions
        {
            private string _title;
            private string _message;
            private string[] _items;

            public EventHandler<DialogClickEventArgs> ItemSelected { get; set; }
            public EventHandler Cancel { get; set; }

            public Activity Activity { get; private set; }

            /// <summary>
            /// Falls back to the string resource when no non-blank title is set. A failing lookup
            /// is swallowed and gives "", which BuildDialog treats as no title.
            /// </summary>
            public string Title
            {
                get
                {
                    if (!string.IsNullOrWhiteSpace(_title))
                    {
                        return _title;
                    }
                    if (TitleResourceId != 0 && Activity.Resources != null)
                    {
                        try
                        {
                            return Activity.Resources.GetString(TitleResourceId);
                        }
                        catch
                        {
                        }
                    }
                    return "";
                }
                set => _title = value;
            }
            public int TitleResourceId { get; set; }

            /// <summary>
            /// Resolves like Title: a non-blank value first, then the string resource, else "".
            /// </summary>
            public string Message
            {
                get
                {
                    if (!string.IsNullOrWhiteSpace(_message))
                    {
                        return _message;
                    }
                    if (MessageResourceId != 0 && Activity.Resources != null)
                    {
                        try
                        {
                            return Activity.Resources.GetString(MessageResourceId);
                        }
                        catch
                        {
                        }
                    }
                    return "";
                }
                set => _message = value;
            }
            public int MessageResourceId { get; set; }

            /// <summary>
            /// A set non-empty array wins. Otherwise the string-array resource is used; a missing
            /// or failing lookup gives an empty array, so BuildDialog adds no list.
            /// </summary>
            public string[] Items
            {
                get
                {
                    if (_items != null && _items.Length > 0)
                    {
                        return _items;
                    }
                    if (ItemsResourceId != 0 && Activity.Resources != null)
                    {
                        try
                        {
                            return Activity.Resources.GetStringArray(ItemsResourceId);
                        }
                        catch
                        {
                        }
                    }
                    return new string[0];
                }
                set => _items = value;
            }
            public int ItemsResourceId { get; set; }

            public View View { get; set; }

            public DialogButton NeutralButton { get; set; }
            public DialogButton NegativeButton { get; set; }
            public DialogButton PositiveButton { get; set; }

            public bool IsCancelable { get; set; }

            public int StyleID { get; set; }

            /// <summary>
            /// StyleID -1 means no explicit theme. BuildDialog uses any value of zero or above as
            /// the dialog theme.
            /// </summary>
            public DialogOptions(Activity activity)
            {
                Activity = activity;
                StyleID = -1;
            }

            /// <summary>
            /// A button with null Text is not added by BuildDialog. ShowLoadingDialog relies on
            /// that to suppress the default OK button without showing a button.
            /// </summary>
            public class DialogButton
            {
                public string Text { get; private set; }
                public EventHandler<DialogClickEventArgs> Action { get; private set; }

                public DialogButton()
                {
                }

                public DialogButton(string text)
                {
                    Text = text;
                }

                public DialogButton(string text, EventHandler<DialogClickEventArgs> action)
                {
                    Text = text;
                    Action = action;
                }
            }
        }

        /// <summary>
        /// Turns options into a builder without creating or showing the dialog. Blank texts and an
        /// empty item list are skipped.
        /// </summary>
        public static AlertDialog.Builder BuildDialog(DialogOptions dialogOptions)
        {
            AlertDialog.Builder alert;

            if (dialogOptions.StyleID < 0)
            {
                alert = new AlertDialog.Builder(dialogOptions.Activity);
            }
            else
            {
                alert = new AlertDialog.Builder(dialogOptions.Activity, dialogOptions.StyleID);
            }

            if (!string.IsNullOrWhiteSpace(dialogOptions.Title))
            {
                alert.SetTitle(dialogOptions.Title);
            }

            if (!string.IsNullOrWhiteSpace(dialogOptions.Message))
            {
                alert.SetMessage(dialogOptions.Message);
            }

            if (dialogOptions.Items.Any())
            {
                alert.SetItems(dialogOptions.Items, dialogOptions.ItemSelected);
            }

            if (dialogOptions.View != null)
            {
                alert.SetView(dialogOptions.View);
            }

            bool hasNeutralButton = dialogOptions.NeutralButton != null;
            bool hasPositiveButton = dialogOptions.PositiveButton != null;
            bool hasNegativeButton = dialogOptions.NegativeButton != null;

            // With no buttons configured at all, one neutral "OK" button is added. Its null
            // handler lets the dialog simply close when it is pressed.
            if (!hasNeutralButton && !hasPositiveButton && !hasNegativeButton)
            {
                alert.SetNeutralButton("OK", (EventHandler<DialogClickEventArgs>)null);
            }
            else
            {
                if (hasNegativeButton)
                {
                    alert.SetNegativeButton(dialogOptions.NegativeButton.Text,
                        dialogOptions.NegativeButton.Action);
                }
                // Only the neutral button is skipped when its Text is null. Negative and positive
                // buttons are passed on as they are.
                if (hasNeutralButton && dialogOptions.NeutralButton.Text != null)
                {
                    alert.SetNeutralButton(dialogOptions.NeutralButton.Text,
                        dialogOptions.NeutralButton.Action);
                }
                if (hasPositiveButton)
                {
                    alert.SetPositiveButton(dialogOptions.PositiveButton.Text,
                        dialogOptions.PositiveButton.Action);
                }
            }

            return alert;
        }

        /// <summary>
        /// Formats and shows a new alert dialog.
        /// </summary>
        public static AlertDialog ShowDialog(Activity activity, string title, string message) =>
            ShowDialog(new DialogOptions(activity)
            {
                Title = title,
                Message = message
            });

        /// <summary>
        /// Builds on the calling thread, creates and shows the dialog on the UI thread, then blocks
        /// the caller in 50 ms steps until the UI thread has assigned the dialog, so it can be
        /// returned.
        /// </summary>
        public static AlertDialog ShowDialog(DialogOptions dialogOptions)
        {
            var alertDialogBuilder = BuildDialog(dialogOptions);

            AlertDialog alertDialog = null;
            dialogOptions.Activity.RunOnUiThread(() =>
            {
                alertDialog = alertDialogBuilder.Create();
                // Applies IsCancelable, which defaults to false. The dialog then cannot be
                // dismissed with back or an outside touch unless the caller opts in.
                alertDialog.SetCancelable(dialogOptions.IsCancelable);
                if (dialogOptions.Cancel != null)
                {
                    alertDialog.CancelEvent += dialogOptions.Cancel;
                }
                alertDialog.Show();
            });

            // The dialog is assigned just before Show, so the loop can end before the dialog is
            // visible.
            while (alertDialog == null)
            {
                Task.Run(async delegate
                {
                    await Task.Delay(50);
                }).Wait();
            }

            return alertDialog;
        }

        public static AlertDialog ShowLoadingDialog(Activity activity, string title, string message) =>
            ShowLoadingDialog(new DialogOptions(activity)
            {
                Title = title,
                Message = message
            });

        /// <summary>
        /// Returns null when there is no options object or activity. Otherwise it changes the given
        /// options by replacing View and possibly NeutralButton before showing them.
        /// </summary>
        public static AlertDialog ShowLoadingDialog(DialogOptions dialogOptions)
        {
            if (dialogOptions == null || dialogOptions.Activity == null)
            {
                return null;
            }
            // An indeterminate horizontal bar becomes the dialog body and animates without a known
            // progress value.
            var progressBar = new ProgressBar(dialogOptions.Activity, null,
                Android.Resource.Attribute.ProgressBarStyleHorizontal)
            {
                Activated = true,
                Enabled = true,
                Indeterminate = true
            };
            dialogOptions.View = progressBar;

            // A non-cancelable loading dialog gets a text-less neutral button. BuildDialog then
            // skips both that button and the default OK, leaving no way to close it from the user
            // interface.
            if (!dialogOptions.IsCancelable)
            {
                dialogOptions.NeutralButton = new DialogOptions.DialogButton();
            }

            return ShowDialog(dialogOptions);
        }
        #endregion

        #region Location Utilities

        /// <summary>
        /// Raised with a null sender from HandlePermissionRequestResult once fine location has been
        /// granted.
        /// </summary>
        public static event EventHandler LocationPermissionGranted;

        /// <summary>
        /// Returns the most recent last known location from the GPS or network provider.
        /// If there is no last known location, returns null. If the location is older than 15 minutes,
        /// a fresh location is requested in the background.
        /// </summary>
        public static Location GetLastKnownLocation(Activity context)
        {
            if (!HasLocationPermission(context))
            {
                RequestLocationPermission(context);
                return null;
            }

            var locationManager = context.GetSystemService(Context.LocationService) as LocationManager;

            Location gpsLocation = locationManager.GetLastKnownLocation(LocationManager.GpsProvider);
            Location networkLocation = locationManager.GetLastKnownLocation(LocationManager.NetworkProvider);

            if (gpsLocation == null && networkLocation == null) return null;

            // Picks whichever fix exists. If both exist, it keeps the one with the later Time, for
            // example a GPS fix at 1000 ms over a network fix at 900 ms.
            var bestLocation = gpsLocation == null || networkLocation == null ? gpsLocation ?? networkLocation
                : gpsLocation.Time > networkLocation.Time ? gpsLocation : networkLocation;

            // Location.Time counts milliseconds since the Unix epoch in UTC, so it is added to
            // that epoch to compare with UtcNow.
            var lastFetch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(bestLocation.Time);
            var timeSince = DateTime.UtcNow - lastFetch;

            if (timeSince > TimeSpan.FromMinutes(15)) // Refresh location if it's too old
            {
                // The fresh fix is not awaited or returned here. This call still returns the older
                // location at once.
                Task.Run(async delegate
                {
                    await GetCurrentLocation(context);
                });
            }

            return bestLocation;
        }
        /// <summary>
        /// Requests one fine-accuracy update delivered on the main looper, then polls the listener
        /// up to 20 times, 50 ms apart. It returns null if no fix arrived in about one second, or
        /// if permission is missing.
        /// </summary>
        public static async Task<Location> GetCurrentLocation(Activity context)
        {
            if (!HasLocationPermission(context))
            {
                return null;
            }

            var locationManager = context.GetSystemService(Context.LocationService) as LocationManager;

            var criteria = new Criteria() { Accuracy = Accuracy.Fine };

            // A new listener per call, so the flag and fix it holds belong only to this request.
            var locationListener = new LocationListener();

            locationManager.RequestSingleUpdate(criteria, locationListener, context.MainLooper);

            var count = 0;
            while (!locationListener.LocationChanged && count < 20)
            {
                await Task.Delay(50);
                count++;
            }
            // A fix that did not come in time is not waited for any longer.
            locationManager.RemoveUpdates(locationListener);

            return locationListener.Location;
        }

        /// <summary>
        /// Checks fine location only. Coarse-only permission counts as not granted.
        /// </summary>
        public static bool HasLocationPermission(Context context) =>
            AndroidX.Core.Content.ContextCompat.CheckSelfPermission(context, Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted;

        public static void RequestLocationPermission(Activity activity) =>
            ActivityCompat.RequestPermissions(activity, new[] { Manifest.Permission.AccessFineLocation },
                LocationRequestCode);

        /// <summary>
        /// Takes the values an activity receives in its permission-result callback. It raises
        /// LocationPermissionGranted only when this is the location request and fine location
        /// appears in the list as granted.
        /// </summary>
        public static void HandlePermissionRequestResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode != LocationRequestCode)
            {
                return;
            }

            var permissionIndex = Array.IndexOf(permissions, Manifest.Permission.AccessFineLocation);
            if (permissionIndex < 0)
            {
                return;
            }
            // Guards against a results array shorter than the permission list before indexing it.
            if (permissionIndex < grantResults.Length &&
                grantResults[permissionIndex] == Android.Content.PM.Permission.Granted)
            {
                LocationPermissionGranted?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Records the latest fix and sets a flag that GetCurrentLocation polls. Provider and
        /// status callbacks are ignored.
        /// </summary>
        class LocationListener : Java.Lang.Object, ILocationListener
        {
            public bool LocationChanged { get; private set; }
            public Location Location { get; private set; }

            public void OnLocationChanged(Location location)
            {
                LocationChanged = true;
                Location = location;
            }

            public void OnProviderDisabled(string provider)
            {
            }

            public void OnProviderEnabled(string provider)
            {
            }

            public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
            {
            }
        }

        #endregion

        #region Image Utility

        /// <summary>
        /// Scale modes placed in the image service URL. ImageScaleFitHeight is handled separately,
        /// so that only the height is sent.
        /// </summary>
        public const string ImageScaleFit = "c_fit";
        public const string ImageScaleFitHeight = "c_fit::HEIGHT";
        public const string ImageScaleFill = "c_fill";
        /// <summary>
        /// Returns a full http or https URL unchanged. Anything else is treated as an image id on
        /// the Cloudinary upload path with automatic quality and format. For example, "a.jpg" with
        /// no scale, 200 by 100 gives ".../c_fill,w_200,h_100/q_auto,f_auto/a.jpg".
        /// </summary>
        private static string GetImageUrl(string baseUrl, string scaleType, int width, int height)
        {
            if (baseUrl.Contains("http://") || baseUrl.Contains("https://")) return baseUrl;

            if (scaleType == ImageScaleFitHeight)
            {
                return $"http://res.cloudinary.com/CLOUD_NAME/image/upload/{ImageScaleFit},h_{height}/q_auto,f_auto/{baseUrl}";
            }

            if (string.IsNullOrWhiteSpace(scaleType))
            {
                scaleType = ImageScaleFill;
            }

            return $"http://res.cloudinary.com/CLOUD_NAME/image/upload/{scaleType},w_{width},h_{height}/q_auto,f_auto/{baseUrl}";
        }

        /// <summary>
        /// Starts preloading each image in the background without waiting for it. The caller gets
        /// control back at the Yield, before any URL is built.
        /// </summary>
        public static async void PreloadImages(IEnumerable<string> images, string imageScale, int width,
            int height)
        {
            if (images == null)
            {
                return;
            }

            await Task.Yield();

            //We actually want these images to be stretched a bit further than the size of the screen
            // (before InitializeScreenUtils has run the sizes are kept).
            width = (int)(width / (ScreenDensity * 0.75) ?? width);
            // The nullable division is null without a density, so the given size is kept. At
            // density 2.0, a height of 600 becomes 600 / 1.5 = 400.
            height = (int)(height / (ScreenDensity * 0.75) ?? height);

            foreach (var image in images)
            {
                var imageUrl = GetImageUrl(image, imageScale, width, height);

                ImageService.Instance.LoadUrl(imageUrl).Preload();
            }
        }

        [Obsolete]
        public static async void
            LoadImage(this ImageViewAsync imageView, Activity context, string imagePath, // Image Source
            string imageScale = ImageScaleFill, // Cloudinary Scaling Method
            bool detectCollisions = true, EventHandler onSuccessCallback = null, EventHandler onErrorCallback = null,
            bool fadeIn = true, int? placeholder = null, ITransformation transformation = null, bool clearView = true,
            bool fadeAnimation = false, int? desiredWidth = null, int? desiredHeight = null)
        {
            // Yielding first returns control to the caller before any view work or waiting.
            await Task.Yield();

            if (imageView == null)
            {
                return;
            }

            // Stops any load still running into this view before a new one starts.
            imageView.CancelLoading();

            // Shows the placeholder, or no image when there is none.
            void ShowPlaceholder()
            {
                if (placeholder == null)
                {
                    imageView.SetImageBitmap(null);
                }
                else
                {
                    imageView.SetImageResource(placeholder.Value);
                }
            }

            // The placeholder and zero alpha are applied on the UI thread. They are skipped when
            // no activity is given, because of the null-conditional call.
            if (clearView)
            {
                context?.RunOnUiThread(delegate
                {
                    ShowPlaceholder();

                    if (fadeIn)
                    {
                        imageView.Alpha = 0;
                    }
                });
            }
            
            // A blank path leaves only the cleared view or placeholder, with no load.
            if (string.IsNullOrWhiteSpace(imagePath))
            {
                return;
            }

            // Polls every 100 ms for a laid-out size. After ten waits without one, the load is
            // abandoned.
            int tryCount = 10;
            while (imageView.Width == 0 || imageView.Height == 0)
            {
                await Task.Delay(100);
                if (--tryCount <= 0)
                {
                    break;
                }
            }

            if (tryCount <= 0)
            {
                return;
            }

            // Explicit sizes override the measured ones. Padding is then taken off both, so the
            // request matches the drawable area.
            var imgWidth = desiredWidth == null ? imageView.MeasuredWidth : desiredWidth.Value;

            var imgHeight = desiredHeight == null ? imageView.MeasuredHeight : desiredHeight.Value;

            var paddingWidth = imageView.PaddingLeft + imageView.PaddingRight;
            var paddingHeight = imageView.PaddingTop + imageView.PaddingBottom;

            imgWidth -= paddingWidth;
            imgHeight -= paddingHeight;

            // Converts pixels to a request size larger than dp. For example, 300 px at density 2.0
            // gives 300 / 1.5 = 200. Before InitializeScreenUtils has run the pixels are kept.
            imgWidth = (int)(imgWidth / (ScreenDensity * 0.75) ?? imgWidth);
            imgHeight = (int)(imgHeight / (ScreenDensity * 0.75) ?? imgHeight);

            // Small targets are scaled up so the longer side reaches 200 while keeping the aspect
            // ratio. For example, 100 by 50 gives a factor of 2.0, which becomes 200 by 100.
            if (imgWidth < 200 && imgHeight < 200)
            {
                var imageScaleUp = 200.0 / Math.Max(imgWidth, imgHeight);
                imgWidth = (int)(imgWidth * imageScaleUp);
                imgHeight = (int)(imgHeight * imageScaleUp);
            }

            // Build and attempt to load the image from cloudinary.
            var imageUrl = GetImageUrl(imagePath, imageScale, imgWidth, imgHeight);

            // The Finish handler sets a string Tag to "". An empty Tag, or one that is not part of
            // this URL, means the view has since been given a different image request. A numeric
            // Tag never collides.
            bool TakenByAnotherRequest()
            {
                var tag = imageView.Tag?.ToString();
                // Returns false when detection is off, when there is no Tag, or when the Tag is
                // numeric. Otherwise, an empty Tag or one not contained in this URL counts as
                // taken.
                return detectCollisions && tag != null && !long.TryParse(tag, out long _) && (tag == "" || !imageUrl.Contains(tag));
            }

            try
            {
                // A missing or non-numeric Tag is replaced with this URL, marking the view as
                // owned by this request. Numeric Tags are kept as they are.
                if (imageView.Tag == null || (!int.TryParse(imageView.Tag.ToString(), out var hash) && !long.TryParse(imageView.Tag.ToString(), out var lHash)))
                {
                    imageView.Tag = imageUrl;
                }

                // Success, Error and Finish run as the first load completes. Finish then starts a
                // second load of the same URL, which applies the transformation and fade.
                var task = ImageService.Instance.LoadUrl(imageUrl).FadeAnimation(fadeAnimation)
                    .Success((imageInformation, loadingResult) =>
                    {
                        // The success callback fires before the collision check, so it is raised
                        // even when the result is then replaced by the placeholder.
                        onSuccessCallback?.Invoke(null, EventArgs.Empty);

                        // Check for tag collisions
                        if (TakenByAnotherRequest())
                        {
                            LogVerbose("#ImageViewAsync % Collision detected, reverting to placeholder");

                            context?.RunOnUiThread(ShowPlaceholder);
                            return;
                        }

                        if (fadeIn)
                        {
                            // Fades back in from the zero alpha set earlier when clearView and
                            // fadeIn were both on.
                            imageView.Animate().Alpha(1).SetDuration(500);
                        }
                    })
                    .Error(exception =>
                    {
                        onErrorCallback?.Invoke(null, EventArgs.Empty);
                        LogVerbose("#ImageViewAsync % Image load error");
                        LogException(exception);
                    })
                    .Finish(args =>
                    {
                        // A view given a different image request since is left to that request.
                        if (TakenByAnotherRequest())
                        {
                            return;
                        }

                        // With clearView, the placeholder is shown again before the second load
                        // replaces it.
                        if (clearView)
                        {
                            context?.RunOnUiThread(ShowPlaceholder);
                        }

                        // Clears a URL Tag after every load the view still holds, whether it
                        // succeeded or failed. Numeric Tags are left untouched.
                        if (imageView.Tag != null && (!int.TryParse(imageView.Tag.ToString(), out hash) && !long.TryParse(imageView.Tag.ToString(), out lHash)))
                        {
                            imageView.Tag = "";
                        }

                        // The second load runs on the UI thread. A RoundedTransformation gets the
                        // view's measured size before it is applied.
                        context?.RunOnUiThread(delegate
                        {
                            var taskParameter = ImageService.Instance.LoadUrl(imageUrl);

                            if (transformation != null)
                            {
                                if (transformation is RoundedTransformation roundedTransformation)
                                {
                                    roundedTransformation.DesiredWidth = imageView.MeasuredWidth;
                                    roundedTransformation.DesiredHeight = imageView.MeasuredHeight;
                                }
                                taskParameter = taskParameter.Transform(transformation);
                            }

                            taskParameter.FadeAnimation(fadeAnimation).IntoAsync(imageView);
                        });
                    });
                // Awaiting lets the catch below log failures from the first load. The Error
                // handler above also logs the exception.
                await task.IntoAsync(imageView);
            }
            catch (Exception e)
            {
                LogError("Failed to download image: " + imageUrl);
                LogException(e);
            }
        }

        /// <summary>
        /// Pauses image work while a list scrolls or flings, and resumes it when scrolling stops at
        /// Idle.
        /// </summary>
        public static void ScrollStateChange(object sender, AbsListView.ScrollStateChangedEventArgs args)
        {
            ImageService.Instance.SetPauseWork(args.ScrollState != ScrollState.Idle);
        }

        #endregion

        #region Image transforms

        /// <summary>
        /// "Rounds" the corners of an image
        /// </summary>
        public class RoundedTransformation : TransformationBase
        {
            /// <summary>
            /// Holds the key from the last Transform call, which Key returns. It is null before the
            /// first transform.
            /// </summary>
            private string _key;

            public float Radius { get; }
            public double? DesiredWidth { get; set; }
            public double? DesiredHeight { get; set; }
            public override string Key => _key;

            /// <summary>
            /// Draws the source, scaled to twice its width and height, through a clamped shader
            /// into a rounded rectangle on a transparent ARGB bitmap. Pixels outside the corners
            /// stay transparent.
            /// </summary>
            protected override Bitmap Transform(Bitmap sourceBitmap, string path, ImageSource source, bool isPlaceholder, string key)
            {
                _key = key;
                
                var sourceWidth = sourceBitmap.Width * 2;
                var sourceHeight = sourceBitmap.Height * 2;

                float radius = Radius;
                if (radius == 0)
                {
                    // Radius 0 produces a full round: half the shorter side, with integer
                    // division, so a doubled 200 by 400 image gets radius 100.
                    radius = Math.Min(sourceWidth, sourceHeight) / 2;
                }
                else
                {
                    // A set radius grows with the average side, counted per 500 px. Radius 10 on a
                    // doubled 200 by 400 image gives 10 * 600 / 2 / 500 = 6.
                    radius = radius * (sourceWidth + sourceHeight) / 2 / 500;
                }

                Bitmap target = Bitmap.CreateBitmap(sourceWidth, sourceHeight, Bitmap.Config.Argb8888);
                target.HasAlpha = true;
                using (var canvas = new Canvas(target))
                using (var paint = new Paint())
                using (var shader = new BitmapShader(Bitmap.CreateScaledBitmap(sourceBitmap, sourceWidth, sourceHeight, false), Shader.TileMode.Clamp, Shader.TileMode.Clamp))
                {
                    paint.SetShader(shader);
                    paint.AntiAlias = true;

                    var rect = new RectF(0, 0, target.Width, target.Height);

                    canvas.DrawRoundRect(rect, radius, radius, paint);

                    return target;
                }
            }

            public RoundedTransformation()
            {
                // The default is 5 dp in pixels. GetPixels gives NaN for this until
                // InitializeScreenUtils has run.
                Radius = (float)GetPixels(5);
            }
        }

        #endregion

        #region Support library

        #region View Utilities

        /// <summary>
        /// Fetch the current page from scroll offset and root view dimensions.
        /// </summary>
        /// <param name="view">The View to check for geometry.</param>
        /// <param name="scrollOffset">An offset relative to actual scroll values</param>
        public static Point GetCurrentPage(this View view, Point scrollOffset = null)
        {
            if (view == null)
            {
                return null;
            }

            double width = view.Width;
            double height = view.Height;

            double xScroll = view.ScrollX;
            double yScroll = view.ScrollY;

            // The offset is subtracted first, so scrolling measured from a shifted origin still
            // maps to pages from 0.
            if (scrollOffset != null)
            {
                xScroll -= scrollOffset.X;
                yScroll -= scrollOffset.Y;
            }

            var x = (int)Math.Round(xScroll / width, MidpointRounding.AwayFromZero);
            var y = (int)Math.Round(yScroll / height, MidpointRounding.AwayFromZero);

            return new Point(x, y);
        }

        /// <summary>
        /// Resolves the color resource for the context and turns the packed int into a Color by
        /// splitting and re-joining its ARGB channels.
        /// </summary>
        public static Android.Graphics.Color GetColorFromResources(Context context, int resourceId)
        {
            int color = AndroidX.Core.Content.ContextCompat.GetColor(context, resourceId);
            int alpha = Android.Graphics.Color.GetAlphaComponent(color);
            int red = Android.Graphics.Color.GetRedComponent(color);
            int green = Android.Graphics.Color.GetGreenComponent(color);
            int blue = Android.Graphics.Color.GetBlueComponent(color);
            return Android.Graphics.Color.Argb(alpha, red, green, blue);
        }

        /// <summary>
        /// Makes the text fit on one line at the view's width by shrinking the paint size one unit
        /// per step. It does nothing before layout or for blank text.
        /// </summary>
        public static void FitText(this TextView textView)
        {
            if (textView.Width <= 0 || textView.Height <= 0)
            {
                return;
            }

            var text = textView.Text;
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            // This is the view's own paint, so the size it ends with stays on the view.
            TextPaint textPaint = textView.Paint;

            new StaticLayout(text, textPaint, textView.Width, Layout.Alignment.AlignNormal, 1, 0, true);
            StaticLayout staticLayout;
            float currentTextSize = textPaint.TextSize;
            do
            {
                // The post-decrement tests the current size first. A size of 20 tries 20, 19 and
                // so on, and stops at the first that fits on one line.
                textPaint.TextSize = currentTextSize--;
                staticLayout = new StaticLayout(text, textPaint, textView.Width, Layout.Alignment.AlignNormal, 1, 0, true);
            } while (staticLayout.LineCount > 1);
        }


        #endregion

        #endregion
    }
}
