// Stands in for Xamarin.Forms.Platform.Android: FormsAppCompatActivity, which loads the Application,
// and the platform behind it, which draws nothing: as the renderers would, it sends Appearing and
// Disappearing to the page that becomes visible or hidden (MainPage set or replaced, navigation push
// and pop, modal push and pop, tab change), writes one line per page shown, and shows alerts, action
// sheets and prompts as lines, answered as Phone.Screen says. Also the renderer types and extensions
// that the app's renderers build on.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Phone;
using Xamarin.Forms.Internals;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;
using Page = Xamarin.Forms.Page;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application) => Platform.Load(application);
    }

    public class Platform : INavigation
    {
        static Platform current;

        readonly Application application;
        readonly List<Page> modalStack = new List<Page>();
        readonly HashSet<Page> followed = new HashSet<Page>();
        List<Page> shown = new List<Page>();

        Platform(Application application)
        {
            this.application = application;
            application.NavigationProxy.Inner = this;
            application.PropertyChanged += OnApplicationPropertyChanged;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, OnActionSheet);
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, OnPrompt);
        }

        /// <summary>
        /// Shows the application's MainPage; an application loaded before is let go.
        /// </summary>
        internal static void Load(Application application)
        {
            current?.Unload();
            current = new Platform(application);
            current.ShowVisiblePage();
        }

        void Unload()
        {
            application.PropertyChanged -= OnApplicationPropertyChanged;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            foreach (var page in followed)
                Unfollow(page);
            followed.Clear();
        }

        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context) =>
            new DefaultRenderer(context, element);

        void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                ShowVisiblePage();
        }

        /// <summary>
        /// The visible page is the top modal page, else MainPage, and within it the current page of each
        /// navigation or tabbed page. Where it changed, the page that went out of view gets Disappearing
        /// and the one that came into view gets Appearing (each passes it on to its own current page).
        /// </summary>
        void ShowVisiblePage()
        {
            var visible = new List<Page>();
            for (var page = modalStack.LastOrDefault() ?? application.MainPage; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                visible.Add(page);

            var hidden = shown;
            shown = visible;
            var same = 0;
            while (same < hidden.Count && same < visible.Count && hidden[same] == visible[same])
                same++;
            if (same == hidden.Count && same == visible.Count)
                return;

            foreach (var page in visible)
            {
                page.IsPlatformEnabled = true;
                Follow(page);
            }
            Screen.CurrentPage = visible.LastOrDefault();
            if (visible.Count > 0)
                Screen.Show("page", string.Join(" > ", visible.Select(Describe)), visible.Last());

            if (same < hidden.Count)
                ((IPageController)hidden[same]).SendDisappearing();
            if (same < visible.Count)
                ((IPageController)visible[same]).SendAppearing();
        }

        static string Describe(Page page) =>
            page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"");

        void Follow(Page page)
        {
            if (!(page is IPageContainer<Page>) || !followed.Add(page))
                return;
            page.PropertyChanged += OnContainerPropertyChanged;
            if (page is INavigationPageController navigation)
            {
                navigation.PushRequested += OnNavigationRequested;
                navigation.PopRequested += OnNavigationRequested;
                navigation.PopToRootRequested += OnNavigationRequested;
            }
        }

        void Unfollow(Page page)
        {
            page.PropertyChanged -= OnContainerPropertyChanged;
            if (page is INavigationPageController navigation)
            {
                navigation.PushRequested -= OnNavigationRequested;
                navigation.PopRequested -= OnNavigationRequested;
                navigation.PopToRootRequested -= OnNavigationRequested;
            }
        }

        void OnContainerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NavigationPage.CurrentPage) && shown.Contains(sender))
                ShowVisiblePage();
        }

        // The page moves at once: there is no animation to wait for.
        static void OnNavigationRequested(object sender, NavigationRequestedEventArgs e) =>
            e.Task = Task.FromResult(true);

        void OnAlert(Page sender, AlertArguments arguments)
        {
            Screen.Show("alert", arguments.Title + ": " + arguments.Message
                + (arguments.Accept == null ? "" : " [" + arguments.Accept + "]") + " [" + arguments.Cancel + "]", arguments);
            var accept = Screen.TakeAnswer(out var answer) ? answer == arguments.Accept : arguments.Accept != null;
            Answer(() => arguments.SetResult(accept));
        }

        void OnActionSheet(Page sender, ActionSheetArguments arguments)
        {
            Screen.Show("action sheet", arguments.Title + ": {" + string.Join(" | ", arguments.Buttons) + "}"
                + (arguments.Destruction == null ? "" : " [" + arguments.Destruction + "]")
                + (arguments.Cancel == null ? "" : " [" + arguments.Cancel + "]"), arguments);
            var choice = Screen.TakeAnswer(out var answer) ? answer : arguments.Cancel;
            Answer(() => arguments.SetResult(choice));
        }

        void OnPrompt(Page sender, PromptArguments arguments)
        {
            Screen.Show("prompt", arguments.Title + ": " + arguments.Message + " [" + arguments.Accept + "] [" + arguments.Cancel + "]", arguments);
            var text = Screen.TakeAnswer(out var answer) ? answer : null;
            Answer(() => arguments.SetResult(text));
        }

        // The person answers after the dialog is up: the answer comes on the main queue.
        static void Answer(Action answer) => new Handler(Looper.MainLooper).Post(answer);

        public IReadOnlyList<Page> ModalStack => modalStack;

        public IReadOnlyList<Page> NavigationStack => new List<Page>();

        public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);

        public Task PushModalAsync(Page modal, bool animated)
        {
            modalStack.Add(modal);
            ShowVisiblePage();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            var modal = modalStack.Last();
            modalStack.RemoveAt(modalStack.Count - 1);
            ShowVisiblePage();
            return Task.FromResult(modal);
        }

        public void InsertPageBefore(Page page, Page before) => throw NotInNavigationPage();

        public Task<Page> PopAsync() => throw NotInNavigationPage();

        public Task<Page> PopAsync(bool animated) => throw NotInNavigationPage();

        public Task PopToRootAsync() => throw NotInNavigationPage();

        public Task PopToRootAsync(bool animated) => throw NotInNavigationPage();

        public Task PushAsync(Page root) => throw NotInNavigationPage();

        public Task PushAsync(Page root, bool animated) => throw NotInNavigationPage();

        public void RemovePage(Page page) => throw NotInNavigationPage();

        static Exception NotInNavigationPage() =>
            new InvalidOperationException("This navigation is not supported globally on Android, please use a NavigationPage.");
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        VisualElementTracker Tracker { get; }

        AView View { get; }
    }

    public class VisualElementTracker
    {
        // Nothing is laid out natively on this phone; the element's own Layout places it.
        public void UpdateLayout()
        {
        }
    }

    /// <summary>
    /// A native view that holds a Forms element and draws nothing.
    /// </summary>
    sealed class DefaultRenderer : ViewGroup, IVisualElementRenderer
    {
        public DefaultRenderer(Context context, VisualElement element) : base(context)
        {
            Element = element;
        }

        public VisualElement Element { get; }

        public VisualElementTracker Tracker { get; } = new VisualElementTracker();

        public AView View => this;

        /// <summary>
        /// The element's type and the texts of its labels and buttons, e.g. "PopUpView: Hi | Fechar".
        /// </summary>
        internal override string Describe()
        {
            var texts = new List<string>();
            void Collect(Element element)
            {
                if (element is Label label && !string.IsNullOrEmpty(label.Text))
                    texts.Add(label.Text);
                if (element is Button button && !string.IsNullOrEmpty(button.Text))
                    texts.Add(button.Text);
                foreach (var child in ((IElementController)element).LogicalChildren)
                    Collect(child);
            }
            Collect(Element);
            return Element.GetType().Name + (texts.Count == 0 ? "" : ": " + string.Join(" | ", texts));
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>
    /// A renderer of a Forms view with its native control. This phone creates no renderers for the
    /// pages it shows, so these keep only the members that the app's renderers override or read.
    /// </summary>
    public abstract class ViewRenderer<TView, TNativeView> : ViewGroup where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        protected abstract TNativeView CreateNativeControl();

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected virtual void UpdateBackgroundColor()
        {
        }
    }

    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
    }

    public class DatePickerRenderer : ViewRenderer<DatePicker, EditText>
    {
        public DatePickerRenderer(Context context) : base(context)
        {
        }

        protected override EditText CreateNativeControl() => new EditText(Context);
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) =>
            AColor.Argb((int)(255 * self.A), (int)(255 * self.R), (int)(255 * self.G), (int)(255 * self.B));
    }

    public static class ContextExtensions
    {
        public static float ToPixels(this Context self, double dp) =>
            (float)Math.Ceiling(dp * self.Resources.DisplayMetrics.Density);
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>
    /// The tabbed page's renderer; see ViewRenderer for why it keeps only these members.
    /// </summary>
    public class TabbedPageRenderer : ViewGroup
    {
        public TabbedPageRenderer(Context context) : base(context)
        {
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}
