/*
 * Shows the same permanent-product offer as MSPermanentVipWindow, but picks one of two layouts by
 * today's date and uses Click handlers on buttons. The constructor stores the product, records a
 * page-view event and makes either gdHalloweenSale or gdUs visible. Button_Click runs the Store
 * purchase and turns its status into a DialogResult, while the close button returns false. Both
 * check box handlers write the shared static PaymentConfig.noLongerDisplay flag.
 */
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.Microsoft;
using ScreenRecorderPlus.Core.Helpers;
using ScreenRecorderPlus.EasyPay.Configs;
using System;
using System.Windows;
using System.Windows.Controls;
using Windows.Services.Store;

namespace ScreenRecorderPlus.EasyPay.Views.Microsoft
{
    /// <summary>
    /// Interaction logic for MSPermanentVipWindowUS.xaml
    /// </summary>
    public partial class MSPermanentVipWindowUS : Window
    {
        public MSPermanentVipWindowUS(StoreProduct permanent)
        {
            // InitializeComponent must come first because the constructor uses the named grids
            // right after, and they are only assigned once the XAML is loaded.
            InitializeComponent();
            this.PermanentProduct = permanent;

            // The event is sent from the constructor, so it fires as soon as the window is
            // created, even if it is never shown.
            EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-Vip挽留弹窗页面");

            // Before the cut-off day the sale grid replaces the regular one. From that day on the
            // regular grid is shown. DateTime.Today has no time part, so the switch happens at
            // local midnight.
            if (DateTime.Today < new DateTime(2021, 11, 2))
            {
                this.gdHalloweenSale.Visibility = Visibility.Visible;
                this.gdUs.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.gdHalloweenSale.Visibility = Visibility.Collapsed;
                this.gdUs.Visibility = Visibility.Visible;
            }
        }

        public StoreProduct PermanentProduct { get; set; }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            PaymentConfig.noLongerDisplay = true;
        }

        private void chkNeverDisplay_Unchecked(object sender, RoutedEventArgs e)
        {
            PaymentConfig.noLongerDisplay = false;
        }

        private void RadiumCornerHoverImageButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        async private void Button_Click(object sender, RoutedEventArgs e)
        {
            EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-Vip挽留弹窗页面-立即购买");
            // The window handle is taken here, at click time, when the window already exists and
            // the handle is non-zero.
            StoreHelper.InitOwernWindow(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            var product = PermanentProduct;
            var result = await product.RequestPurchaseAsync();

            string strMsg = string.Empty;
            // The extended error message is shown in addition to the status handling below, not
            // instead of it.
            if (result.ExtendedError != null)
            {
                MesgBox.ShowDialog(result.ExtendedError.Message, this);
            }

            // Statuses not listed, such as NotPurchased, set no DialogResult, so the offer stays
            // open.
            switch (result.Status)
            {
                case StorePurchaseStatus.Succeeded:
                    // The reported amount is in hundredths and truncated by the int cast, so 19.5
                    // becomes 1950.
                    EasyPayHelper.ReportPurchase?.Invoke(Utils.GetMicroSoftStoreProductKind(PermanentProduct), (int)(Utils.GetStoreProductAmount(PermanentProduct) * 100), PermanentProduct.Price.CurrencyCode, "microsoft", null, true, false);
                    EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-Vip挽留弹窗页面-购买成功");
                    this.DialogResult = true;
                    break;
                case StorePurchaseStatus.ServerError:
                    MesgBox.ShowDialog(LanguageHelper.GetValue("ServerError"), this);
                    break;
                case StorePurchaseStatus.NetworkError:
                    MesgBox.ShowDialog(LanguageHelper.GetValue("NetworkError"), this);
                    break;
                // An owned product closes the dialog with true but is not reported as a new
                // purchase.
                case StorePurchaseStatus.AlreadyPurchased:
                    this.DialogResult = true;
                    break;
            }
        }
    }
}
