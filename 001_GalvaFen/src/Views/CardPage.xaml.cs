/*
 * Shows the signed-in client's loyalty card as a page with three panels (card, vouchers and
 * transactions) and lets the client add a voucher by code. The constructor takes the last nine
 * characters of the card code, renders them as a QR code and starts loading points and savings.
 * The tab buttons go through ChangePage, which toggles panel visibility and reloads that panel's
 * data. Each loader shows the loading view, queries the loyalty manager on a background task, then
 * assigns results and hides the loading view on the main thread.
 */
using RestaurantApp;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using GalvaFen.Models;
using IxroVex.Unified;
using GalvaFen.Core;
using GalvaFen.Resources;

namespace GalvaFen.Views
{
    public partial class CardPage : ContentPage
    {
        /// <summary>
        /// Holds only the trimmed card code set in the constructor; LoadQRCode encodes this value.
        /// </summary>
        public string CardNumber { get; set; }
        ZXing.Net.Mobile.Forms.ZXingBarcodeImageView barcode;

        private string cardPoints;

        /// <summary>
        /// Bound by the page; the setter raises PropertyChanged on every assignment, even when the
        /// value is unchanged.
        /// </summary>
        public string CardPoints
        {
            get { return cardPoints; }
            set
            {
                cardPoints = value;
                OnPropertyChanged(nameof(CardPoints));
            }
        }

        private string cardSavings;

        public string CardSavings
        {
            get { return cardSavings; }
            set
            {
                cardSavings = value;
                OnPropertyChanged(nameof(CardSavings));
            }
        }

        public CardPage()
        {
            CardNumber = ApplicationManager.Instance.LoyaltyManager.Client.CodCartao;
            // Keeps the last nine characters, so a 13-character code keeps characters 5 through
            // 13. A code shorter than nine characters makes Substring throw
            // ArgumentOutOfRangeException here.
            CardNumber = CardNumber.Substring(CardNumber.Length - 9);
            // Set before InitializeComponent so bindings declared in the XAML resolve against this
            // page's properties from the start.
            BindingContext = this;
            InitializeComponent();
            BuildLayout();

            // LoadQRCode needs barResult, so it must run after BuildLayout.
            LoadQRCode();
            LoadCard();
        }

        private async void LoadItems()
        {
            await Task.Yield();
        }

        private void LoadCard()
        {
            ToggleLoading(true);
            // The loyalty calls run off the UI thread; CardPoints and CardSavings, which the
            // labels bind, are assigned on the main thread with ToggleLoading.
            Task.Run(async () =>
            {
                await Task.Delay(300);
                // A null converted points value becomes 0 through GetValueOrDefault, so the label
                // shows a zero amount rather than staying empty.
                var points = UnifiedUtils.GetCurrencyString(ApplicationManager.Instance.LoyaltyManager.GetConvertedPoints().GetValueOrDefault(), "pt-PT", false);

                var discounts = ApplicationManager.Instance.LoyaltyManager.GetCardStatisticDiscounts();
                // The "C" format uses the current culture's currency, unlike the points string,
                // which is fixed to pt-PT.
                var savings = discounts.Discount.ToString("C");

                Device.BeginInvokeOnMainThread(() =>
                {
                    CardPoints = points;
                    CardSavings = savings;
                    ToggleLoading(false);
                });
            });
        }

        private void LoadVouchers()
        {
            ToggleLoading(true);
            Task.Run(async () =>
            {
                await Task.Delay(300);
                IEnumerable<ClientVoucher> Vouchers = ApplicationManager.Instance.LoyaltyManager.GetVoucherClientList();
                // The redeemed list is fetched with argument 10, while the available list is
                // fetched without a limit argument.
                IEnumerable<ClientVoucher> VouchersRedeemed = ApplicationManager.Instance.LoyaltyManager.GetVoucherClientListRedeemed(10);

                Device.BeginInvokeOnMainThread(() =>
                {
                    ToggleLoading(false);

                    CollectionViewAvailableVouchers.ItemsSource = Vouchers;
                    CollectionViewRedeemedVouchers.ItemsSource = VouchersRedeemed;
                });
            });
        }

        private void LoadTransactions()
        {
            ToggleLoading(true);
            Task.Run(async () =>
            {
                await Task.Delay(300);
                // Only transactions from the last two years, counted back from the device's local
                // time, are requested.
                IEnumerable<LoyaltyTransaction> transactions = ApplicationManager.Instance.LoyaltyManager.GetTransactions(minDate: DateTime.Now.AddYears(-2));
                
                Device.BeginInvokeOnMainThread(() =>
                {
                    ToggleLoading(false);

                    CollectionViewTransactions.ItemsSource = transactions;
                });
            });
        }

        private void ApplyItems(IEnumerable<PromotionVoucher> vouchers, IEnumerable<TransactionModel> transactions)
        {
            CollectionViewAvailableVouchers.ItemsSource = vouchers;
            CollectionViewRedeemedVouchers.ItemsSource = vouchers;
            CollectionViewTransactions.ItemsSource = transactions;

            ToggleLoading(false);
        }

        /// <summary>
        /// For example, PageEnum.Vouchers disables ButtonVouchers, enables the other two buttons,
        /// shows only GridVouchers and calls LoadVouchers. The selected tab's button is disabled,
        /// so it can't be tapped again, and each tab switch refetches that panel's data.
        /// </summary>
        private void ChangePage(PageEnum page)
        {
            ButtonCard.IsEnabled = page != PageEnum.Card;
            ButtonVouchers.IsEnabled = page != PageEnum.Vouchers;
            ButtonTransactions.IsEnabled = page != PageEnum.Transactions;
            GridCard.IsVisible = page == PageEnum.Card;
            GridVouchers.IsVisible = page == PageEnum.Vouchers;
            StackLayoutTransactions.IsVisible = page == PageEnum.Transactions;

            switch (page)
            {
                case PageEnum.Card:
                    LoadCard();
                    break;

                case PageEnum.Vouchers:
                    LoadVouchers();
                    break;

                case PageEnum.Transactions:
                    LoadTransactions();
                    break;
            }
        }

        private void LoadQRCode()
        {
            try
            {
                // The barcode view is created and placed only once; later calls just replace the
                // encoded value.
                if (barcode == null)
                {
                    barcode = new ZXing.Net.Mobile.Forms.ZXingBarcodeImageView
                    {
                        HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                        VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.WhiteSmoke
                    };
                    barcode.BarcodeFormat = ZXing.BarcodeFormat.QR_CODE;
                    // The QR image is rendered at 500 by 500 pixels and then stretched by the fill
                    // layout options.
                    barcode.BarcodeOptions.Width = 500;
                    barcode.BarcodeOptions.Height = 500;
                    barcode.BarcodeValue = CardNumber;
                    this.barResult.Content = barcode;
                }
                else
                {
                    barcode.BarcodeValue = CardNumber;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs on the main thread after a voucher-code attempt; the entry is cleared in both
        /// outcomes, and only success reloads the voucher lists.
        /// </summary>
        private void HandleVoucherResult(bool result)
        {
            ToggleLoading(false);

            if (result == false)
            {
                DisplayAlert(AppResources.AddVoucher, AppResources.AddVoucherError, "OK");
                entryVoucherCode.Text = "";
            }
            else
            {
                DisplayAlert(AppResources.AddVoucher, AppResources.AddVoucherOK, "OK");
                entryVoucherCode.Text = "";
                // LoadVouchers shows the loading view again, so it reappears right after the
                // success alert.
                LoadVouchers();
            }
        }

        private void ToggleLoading(bool ShowIt)
        {
            if (ShowIt)
                LoadingView.Show();
            else
                LoadingView.Hide();
        }

        private void CardButtonClickedEvent(object sender, EventArgs e)
        {
            ChangePage(PageEnum.Card);
        }

        private void VouchersButtonClickedEvent(object sender, EventArgs e)
        {
            ChangePage(PageEnum.Vouchers);
            // Each visit to the vouchers tab resets the sub-view to the available list, whichever
            // list was open before.
            AvailableVouchersButtonClickedEvent(null, null);
        }

        private void TransactionsButtonClickedEvent(object sender, EventArgs e)
        {
            ChangePage(PageEnum.Transactions);
        }

        /// <summary>
        /// Available and redeemed lists are exclusive: exactly one is visible, and its button is
        /// disabled.
        /// </summary>
        private void AvailableVouchersButtonClickedEvent(object sender, EventArgs e)
        {
            ButtonAvailableVouchers.IsEnabled = false;
            ButtonRedeemedVouchers.IsEnabled = true;
            CollectionViewAvailableVouchers.IsVisible = true;
            CollectionViewRedeemedVouchers.IsVisible = false;
        }

        private void RedeemedVouchersButtonClickedEvent(object sender, EventArgs e)
        {
            ButtonAvailableVouchers.IsEnabled = true;
            ButtonRedeemedVouchers.IsEnabled = false;
            CollectionViewAvailableVouchers.IsVisible = false;
            CollectionViewRedeemedVouchers.IsVisible = true;
        }

        private void entryVoucherCode_Completed(object sender, EventArgs e)
        {
            // Null or empty text does nothing. Whitespace-only text passes this check and is sent
            // as an empty string after Trim.
            if (string.IsNullOrEmpty(entryVoucherCode.Text) == false)
            {
                ToggleLoading(true);
                Task.Run(() =>
                {
                    var result = ApplicationManager.Instance.LoyaltyManager.CreateForExternalVoucher(entryVoucherCode.Text.Trim());
                    // Any result other than ActiveVoucherResult.Ok is reported to the user as a
                    // failure.
                    bool added = (result == Loyalty.ActiveVoucherResult.Ok);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HandleVoucherResult(added);
                    });
                });
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

    }
}
