/*
 * Builds the card page entirely in code: a title view, a strip of three tab buttons, and three
 * panels stacked in one grid cell (the card with a voucher-code entry, a barcode area and points
 * and savings; the two voucher lists; the transactions list), with a loading overlay on top. All
 * three panels share a cell, so their IsVisible flags alone decide which one shows. At start the
 * card panel is visible and its button is disabled. Card text comes from OneWay bindings on
 * CardNumber, CardPoints and CardSavings, resolved against the page's inherited BindingContext.
 * Two item templates are read from the page's own Resources, so both keys must already exist when
 * BuildLayout runs.
 */
using System;
using GalvaFen.Resources;
using Xamarin.Forms;

namespace GalvaFen.Views
{
    public partial class CardPage : ContentPage
    {
        /// <summary>
        /// Fields keep references to controls created in BuildLayout so other members of this
        /// partial class can reach them after construction; anything held only in a local is
        /// reachable afterwards only through the visual tree.
        /// </summary>
        private Button ButtonCard, ButtonVouchers, ButtonTransactions, ButtonAvailableVouchers, ButtonRedeemedVouchers;
        private Grid GridCard, GridVouchers;
        private StackLayout StackLayoutTransactions;
        private Entry entryVoucherCode;
        private ContentView barResult;
        private Label lblPoints, lblSavings;
        /// <summary>
        /// The value spans are kept apart from their labels because each label's FormattedText
        /// mixes a fixed caption span with one bound span.
        /// </summary>
        private Span lblPointsValue, lblSavingsValue;
        private CollectionView CollectionViewAvailableVouchers, CollectionViewRedeemedVouchers, CollectionViewTransactions;
        private LoadingView LoadingView;

        /// <summary>
        /// Builds the page in code; later children draw on top, so LoadingView overlays everything.
        /// The item templates are the XAML ones (and its code twin AvailableVoucherTemplate), which
        /// bind the voucher and transaction members.
        /// </summary>
        private void BuildLayout()
        {
            Label titleLabel = new Label();
            // Shifts the title 16 units left on Android only; every other platform gets a zero
            // margin.
            titleLabel.Margin = Device.RuntimePlatform == Device.Android ? new Thickness(-16, 0, 0, 0) : new Thickness(0, 0, 0, 0);
            titleLabel.Text = AppResources.LabelCardLogin;
            titleLabel.VerticalOptions = LayoutOptions.Center;
            // Every Application.Current.Resources lookup here uses the dictionary indexer, so a
            // missing key throws KeyNotFoundException and BuildLayout stops part way.
            titleLabel.Style = (Style)Application.Current.Resources["NavigationTitleLabelStyle"];
            NavigationPage.SetTitleView(this, titleLabel);

            Grid mainGrid = new Grid();

            // Star rows split height 99 to 1: on a 800-unit page the content gets 792 and the
            // bottom strip 8.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(99, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // This grid holds both the tab buttons (row 0) and, via contentGrid, the panel area
            // (row 1). Rows split 8 to 92, so on 792 units the buttons get about 63 and the panels
            // about 729.
            Grid cardButtonGrid = new Grid { Margin = new Thickness(10, 10, 10, 0) };
            Grid.SetRow(cardButtonGrid, 0);
            cardButtonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8, GridUnitType.Star) });
            cardButtonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(92, GridUnitType.Star) });

            // Three equal star columns give each tab button a third of the width.
            cardButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            cardButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            cardButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Starts disabled, matching GridCard being the visible panel at start.
            ButtonCard = new Button { Text = AppResources.LabelMyCard, IsEnabled = false, Style = (Style)Application.Current.Resources["MicroButtonStyle"] };
            Grid.SetRow(ButtonCard, 0);
            Grid.SetColumn(ButtonCard, 0);
            ButtonCard.Clicked += CardButtonClickedEvent;

            cardButtonGrid.Children.Add(ButtonCard);

            ButtonVouchers = new Button { Text = AppResources.LabelVouchers, Style = (Style)Application.Current.Resources["MicroButtonStyle"] };
            Grid.SetRow(ButtonVouchers, 0);
            Grid.SetColumn(ButtonVouchers, 1);
            ButtonVouchers.Clicked += VouchersButtonClickedEvent;

            cardButtonGrid.Children.Add(ButtonVouchers);

            ButtonTransactions = new Button { Text = AppResources.LabelTransactions, Style = (Style)Application.Current.Resources["MicroButtonStyle"] };
            Grid.SetRow(ButtonTransactions, 0);
            Grid.SetColumn(ButtonTransactions, 2);
            ButtonTransactions.Clicked += TransactionsButtonClickedEvent;

            cardButtonGrid.Children.Add(ButtonTransactions);

            // contentGrid spans all three button columns so the panels use the full width under
            // the tab strip.
            Grid contentGrid = new Grid();
            Grid.SetRow(contentGrid, 1);
            Grid.SetColumn(contentGrid, 0);
            Grid.SetColumnSpan(contentGrid, 3);

            // Fixed 20-unit padding rows at top and bottom; row 1 (code entry) and row 3 (points)
            // size to content, and row 2 (barcode) takes the rest.
            GridCard = new Grid { IsVisible = true };
            GridCard.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            GridCard.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            GridCard.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            GridCard.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            GridCard.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });

            StackLayout stackLayoutVoucherTextBox = new StackLayout { HorizontalOptions = LayoutOptions.Center };
            Grid.SetRow(stackLayoutVoucherTextBox, 1);

            Label labelInputVoucherCode = new Label { HorizontalOptions = LayoutOptions.Center, Text = AppResources.LabelInputVoucherCode, FontSize = 14 };
            labelInputVoucherCode.Style = (Style)Application.Current.Resources["SummaryLabelStyle"];

            stackLayoutVoucherTextBox.Children.Add(labelInputVoucherCode);

            // BoxView is added before the Entry, so the Entry draws over it and the faint yellow
            // box (opacity 0.3) shows as the field's background across the 220-unit width.
            Grid cardVoucherHolder = new Grid { HorizontalOptions = LayoutOptions.Center };
            cardVoucherHolder.WidthRequest = 220;

            BoxView borderContentView = new BoxView { };
            borderContentView.CornerRadius = new CornerRadius(2.5);
            borderContentView.BackgroundColor = (Color)Application.Current.Resources["YellowColor"];
            borderContentView.Opacity = 0.3;

            entryVoucherCode = new Entry();
            // Completed fires when the user confirms the entry, for example with the keyboard's
            // return key; it is the only hook wired on this field.
            entryVoucherCode.Completed += entryVoucherCode_Completed;

            cardVoucherHolder.Children.Add(borderContentView);
            cardVoucherHolder.Children.Add(entryVoucherCode);

            stackLayoutVoucherTextBox.Children.Add(cardVoucherHolder);

            GridCard.Children.Add(stackLayoutVoucherTextBox);

            StackLayout stackLayoutBarCode = new StackLayout() { Orientation = StackOrientation.Vertical };
            Grid.SetRow(stackLayoutBarCode, 2);

            // An empty 500 by 500 ContentView held in a field so its Content can be set after
            // construction.
            barResult = new ContentView
            {
                HeightRequest = 500,
                WidthRequest = 500
            };

            stackLayoutBarCode.Children.Add(barResult);

            Label cardNumberLabel = new Label { HorizontalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)), HorizontalTextAlignment = TextAlignment.Center };
            cardNumberLabel.Style = (Style)Application.Current.Resources["ContentLabelStyle"];

            // Spans render in order: identification caption, a line break, the on-store caption,
            // then the bound card number with no separator after the caption.
            var cardNumberFormattedString = new FormattedString();
            cardNumberFormattedString.Spans.Add(new Span { Text = AppResources.CardPageIndentificationCode });
            cardNumberFormattedString.Spans.Add(new Span { Text = Environment.NewLine });
            cardNumberFormattedString.Spans.Add(new Span { Text = AppResources.CardPageOnStore });

            // Path is resolved against the BindingContext the span inherits from the page; if the
            // context lacks CardNumber the span stays empty, with no exception.
            var cardNumberBinding = new Binding
            {
                Mode = BindingMode.OneWay,
                Path = "CardNumber",
            };

            var cardNumberSpan = new Span();
            cardNumberSpan.SetBinding(Span.TextProperty, cardNumberBinding);
            cardNumberFormattedString.Spans.Add(cardNumberSpan);

            cardNumberLabel.FormattedText = cardNumberFormattedString;

            stackLayoutBarCode.Children.Add(cardNumberLabel);

            GridCard.Children.Add(stackLayoutBarCode);

            StackLayout pointsStackLayout = new StackLayout { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(pointsStackLayout, 3);

            Grid pointsHolder = new Grid();
            pointsHolder.WidthRequest = 250;

            BoxView pointsBorderView = new BoxView { };
            pointsBorderView.BackgroundColor = (Color)Application.Current.Resources["YellowColor"];
            // Yellow box under a white box inset 4 units on every side, so 4 units of yellow show
            // as a rounded border; with the 250-unit width the white area is 242 wide.
            pointsBorderView.CornerRadius = new CornerRadius(5);

            BoxView CentralContentView = new BoxView { };
            CentralContentView.Margin = new Thickness(4, 4, 4, 4);
            CentralContentView.BackgroundColor = Color.White;
            CentralContentView.CornerRadius = new CornerRadius(5);

            pointsHolder.Children.Add(pointsBorderView);
            pointsHolder.Children.Add(CentralContentView);

            // The label is added after both boxes, so it draws on the white area.
            lblPoints = new Label { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

            var lblPointsTextBinding = new Binding
            {
                Mode = BindingMode.OneWay,
                Path = "CardPoints",
            };

            lblPointsValue = new Span { FontSize = 18 };
            lblPointsValue.SetBinding(Span.TextProperty, lblPointsTextBinding);
            lblPointsValue.TextColor = (Color)Application.Current.Resources["TextColor"];
            // TextColor is set directly, and a directly set value outranks a Style setter in
            // Xamarin.Forms, so the style cannot change this color.
            lblPointsValue.Style = (Style)Application.Current.Resources["TitleLabelStyle"];

            var lblPointsFormattedText = new FormattedString();
            // Fixed caption span, followed by the bound value span, so the points read as caption
            // then number on one line.
            lblPointsFormattedText.Spans.Add(new Span { Text = AppResources.CardPagePoints, TextColor = (Color)Application.Current.Resources["TextColor"], Style = (Style)Application.Current.Resources["ContentLabelStyle"], FontSize = 17 });
            lblPointsFormattedText.Spans.Add(lblPointsValue);

            lblPoints.FormattedText = lblPointsFormattedText;

            pointsHolder.Children.Add(lblPoints);

            pointsStackLayout.Children.Add(pointsHolder);

            var lblSavingsTextBinding = new Binding
            {
                Mode = BindingMode.OneWay,
                Path = "CardSavings"
            };

            // Same pattern as points, but the value is drawn in YellowColor and the caption at 17
            // rather than the value's 18.
            lblSavingsValue = new Span { FontSize = 17 };
            lblSavingsValue.SetBinding(Span.TextProperty, lblSavingsTextBinding);
            lblSavingsValue.TextColor = (Color)Application.Current.Resources["YellowColor"];
            lblSavingsValue.Style = (Style)Application.Current.Resources["TitleLabelStyle"];

            var lblSavingsFormattedText = new FormattedString();
            lblSavingsFormattedText.Spans.Add(new Span { FontSize = 17, Text = AppResources.CardPageSaved, TextColor = (Color)Application.Current.Resources["TextColor"], Style = (Style)Application.Current.Resources["ContentLabelStyle"] });
            lblSavingsFormattedText.Spans.Add(lblSavingsValue);

            lblSavings = new Label { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            lblSavings.FormattedText = lblSavingsFormattedText;

            // Savings sits below the bordered points box inside the same centered stack, in
            // GridCard row 3.
            pointsStackLayout.Children.Add(lblSavings);

            GridCard.Children.Add(pointsStackLayout);

            contentGrid.Children.Add(GridCard);

            // Hidden at start; sits in the same contentGrid cell as GridCard and
            // StackLayoutTransactions.
            GridVouchers = new Grid { IsVisible = false };
            GridVouchers.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            GridVouchers.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Star columns 40, 40 and 20: at 300 units wide the two tab buttons get 120 each and
            // the last 60 stays empty in row 0.
            GridVouchers.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
            GridVouchers.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
            GridVouchers.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });

            // Starts disabled, matching CollectionViewAvailableVouchers being the visible list at
            // start.
            ButtonAvailableVouchers = new Button { Text = AppResources.CardPageAvailable, IsEnabled = false, Style = (Style)Application.Current.Resources["TabButtonStyle"], FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Button)) };
            Grid.SetRow(ButtonAvailableVouchers, 0);
            Grid.SetColumn(ButtonAvailableVouchers, 0);
            ButtonAvailableVouchers.Clicked += AvailableVouchersButtonClickedEvent;

            GridVouchers.Children.Add(ButtonAvailableVouchers);

            ButtonRedeemedVouchers = new Button { Text = AppResources.CardPageRansomed, Style = (Style)Application.Current.Resources["TabButtonStyle"], FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Button)) };
            Grid.SetRow(ButtonRedeemedVouchers, 0);
            Grid.SetColumn(ButtonRedeemedVouchers, 1);
            ButtonRedeemedVouchers.Clicked += RedeemedVouchersButtonClickedEvent;

            GridVouchers.Children.Add(ButtonRedeemedVouchers);

            CollectionViewAvailableVouchers = new CollectionView { IsVisible = true };
            Grid.SetRow(CollectionViewAvailableVouchers, 1);
            Grid.SetColumn(CollectionViewAvailableVouchers, 0);
            Grid.SetColumnSpan(CollectionViewAvailableVouchers, 3);
            // Shown in place of the items when the available list has nothing to display.
            CollectionViewAvailableVouchers.EmptyView = new StackLayout
            {
                Children =
                {
                    new Image { Margin = new Thickness(0, 100, 0, 0), HorizontalOptions = LayoutOptions.Center, WidthRequest = 150, Source = ImageSource.FromFile("empty_vouchers")},
                    new Label { Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.Center, Text = AppResources.CardPageNoVouchers, Style = (Style)Application.Current.Resources["ContentLabelStyle"]}
                }
            };

            // WidthRequest asks for far more width than any screen offers, so the label is held to
            // the full row width and End alignment puts the text at the right edge.
            var availableVoucherRowHeader = new Label { WidthRequest = 1e+10, HorizontalOptions = LayoutOptions.EndAndExpand, HorizontalTextAlignment = TextAlignment.End, FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)) };
            availableVoucherRowHeader.Text = AppResources.CardPageExpire;
            availableVoucherRowHeader.TextColor = (Color)Application.Current.Resources["BlueColor"];
            availableVoucherRowHeader.Style = (Style)Application.Current.Resources["ContentLabelStyle"];

            CollectionViewAvailableVouchers.Header = availableVoucherRowHeader;


            // The factory runs for each item view created and builds a fresh
            // AvailableVoucherTemplate each time, passing this page in parentValues before calling
            // LoadDataTemplate.
            CollectionViewAvailableVouchers.ItemTemplate = new DataTemplate(() => new AvailableVoucherTemplate { parentValues = new object[] { this } }.LoadDataTemplate());

            GridVouchers.Children.Add(CollectionViewAvailableVouchers);

            // Shares row 1 and the full width with the available list; only one of the two is
            // visible at a time at start.
            CollectionViewRedeemedVouchers = new CollectionView { IsVisible = false };
            Grid.SetRow(CollectionViewRedeemedVouchers, 1);
            Grid.SetColumn(CollectionViewRedeemedVouchers, 0);
            Grid.SetColumnSpan(CollectionViewRedeemedVouchers, 3);
            // Built the same way as the available list's empty view, with its own instances, since
            // a view can only have one parent.
            CollectionViewRedeemedVouchers.EmptyView = new StackLayout
            {
                Children =
                {
                    new Image { Margin = new Thickness(0, 100, 0, 0), HorizontalOptions = LayoutOptions.Center, WidthRequest = 150, Source = ImageSource.FromFile("empty_vouchers")},
                    new Label { Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.Center, Text = AppResources.CardPageNoVouchers, Style = (Style)Application.Current.Resources["ContentLabelStyle"]}
                }
            };

            var redeemedVoucherRowHeader = new Label { WidthRequest = 1e+10, HorizontalOptions = LayoutOptions.EndAndExpand, HorizontalTextAlignment = TextAlignment.End, FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)) };
            redeemedVoucherRowHeader.Text = AppResources.CardPageRedeemedIN;
            redeemedVoucherRowHeader.TextColor = (Color)Application.Current.Resources["BlueColor"];
            redeemedVoucherRowHeader.Style = (Style)Application.Current.Resources["ContentLabelStyle"];

            CollectionViewRedeemedVouchers.Header = redeemedVoucherRowHeader;


            // Read from the page's own Resources by key; the cast fails or the indexer throws if
            // that entry is missing or is not a DataTemplate.
            CollectionViewRedeemedVouchers.ItemTemplate = (DataTemplate)Resources["ClientVoucherTemplate"];

            GridVouchers.Children.Add(CollectionViewRedeemedVouchers);

            contentGrid.Children.Add(GridVouchers);

            StackLayoutTransactions = new StackLayout { Orientation = StackOrientation.Vertical, IsVisible = false };

            // Disabled and without a Clicked handler, so it only serves as a styled heading for
            // the transactions list.
            Button buttonLastTransaction = new Button { HorizontalOptions = LayoutOptions.Start, Text = AppResources.CardPageLastTransaction, IsEnabled = false, FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Button)) };
            buttonLastTransaction.Style = (Style)Application.Current.Resources["TabButtonStyle"];

            StackLayoutTransactions.Children.Add(buttonLastTransaction);

            StackLayout transactionsStackLayout = new StackLayout();

            // The string is converted implicitly to a file image source, unlike the voucher
            // images, which call ImageSource.FromFile.
            Image transactionImage = new Image { Margin = new Thickness(0, 100, 0, 0), HorizontalOptions = LayoutOptions.Center, WidthRequest = 150, Source = "empty_transactions" };
            Label textTransactions = new Label { Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.Center, Text = AppResources.CardPageEmptyTransaction };
            textTransactions.Style = (Style)Application.Current.Resources["ContentLabelStyle"];
            transactionsStackLayout.Children.Add(transactionImage);
            transactionsStackLayout.Children.Add(textTransactions);

            CollectionViewTransactions = new CollectionView();
            // This stack is shown when the transactions list has no items.
            CollectionViewTransactions.EmptyView = transactionsStackLayout;

            // Like the redeemed list, this template must already exist in the page's Resources
            // under this key.
            CollectionViewTransactions.ItemTemplate = (DataTemplate)Resources["LoyaltyTransactionTemplate"];

            StackLayoutTransactions.Children.Add(CollectionViewTransactions);

            contentGrid.Children.Add(StackLayoutTransactions);

            // contentGrid was placed in row 1 spanning all three columns, so the panels fill the
            // area under the tab strip.
            cardButtonGrid.Children.Add(contentGrid);

            mainGrid.Children.Add(cardButtonGrid);

            // Fills mainGrid's thin bottom row with an opaque light grey strip.
            BoxView boxView = new BoxView();
            Grid.SetRow(boxView, 1);
            boxView.HorizontalOptions = LayoutOptions.FillAndExpand;
            boxView.Color = Color.FromRgba(241, 241, 241, 255);

            mainGrid.Children.Add(boxView);

            LoadingView = new LoadingView();

            // mainGrid and LoadingView share the single cell of rootGrid.
            Grid rootGrid = new Grid();

            rootGrid.Children.Add(mainGrid);

            rootGrid.Children.Add(LoadingView);

            // Setting Content replaces anything the page showed before, so calling BuildLayout a
            // second time would rebuild every control and re-subscribe fresh handlers on the new
            // ones.
            Content = rootGrid;
        }
    }
}
