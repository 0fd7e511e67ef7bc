/*
 * Shows a retention offer for one permanent Microsoft Store product and buys it through the Store
 * purchase flow. The product given to the constructor is kept in PermanentProduct. Window_Loaded
 * fills the title and price from it, and BuyNow requests the purchase and maps the returned status
 * to a DialogResult. Because the window is closed by setting DialogResult, the caller gets true
 * for a new or existing purchase and false for a close or a missing config file. The check box
 * only toggles the static PaymentConfig.noLongerDisplay flag.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.Microsoft;
using ScreenRecorderPlus.EasyPay.ViewModels.Microsoft;
using Windows.ApplicationModel.Store;
using Windows.Foundation;
using Windows.Services.Store;
using ScreenRecorderPlus.Core.Helpers;
using ScreenRecorderPlus.EasyPay.Configs;

namespace ScreenRecorderPlus.EasyPay.Views.Microsoft
{
    /// <summary>
    /// Interaction logic for MSPermanentVipWindow.xaml
    /// </summary>
    public partial class MSPermanentVipWindow : Window
    {
        public StoreProduct PermanentProduct { get; set; }
        public MSPermanentVipWindow(StoreProduct permanent)
        {
            this.PermanentProduct = permanent;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-Vip挽留弹窗页面");

            // Without the config file the dialog is dismissed with false at once, and the product
            // text is never filled.
            if (File.Exists(PaymentConfig.newConfigPath))
            {

                tbProductTitle.Text = PermanentProduct.Title;
                tbPrice.Text = PermanentProduct.Price.FormattedPrice;
            }
            else
            {
                this.DialogResult = false;
            }
               
        }

        private void OnTick(object sender, EventArgs e)
        {
        }

       

        async private void BuyNow(object sender, MouseButtonEventArgs e)
        {
            EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-Vip挽留弹窗页面-立即购买");
            // Passes this window's native handle to StoreHelper before the request. The handle is
            // only non-zero once the window has been created, which is true by the time the user
            // can click.
            StoreHelper.InitOwernWindow(new System.Windows.Interop.WindowInteropHelper(this).Handle);

            var product = PermanentProduct;
            var result = await product.RequestPurchaseAsync();

            string strMsg = string.Empty;
            // An extended error is shown but does not stop the switch below, so a failed request
            // can show both the raw error text and a localized status message.
            if (result.ExtendedError != null)
            {
                MesgBox.ShowDialog(result.ExtendedError.Message, this);
            }

            // Statuses not listed here, such as NotPurchased when the user cancels, set no
            // DialogResult and leave the window open for another try or a close.
            switch (result.Status)
            {
                case StorePurchaseStatus.Succeeded:
                    // The amount is sent in hundredths: the value from Utils.GetStoreProductAmount
                    // is multiplied by 100 and truncated by the cast, so 19.5 becomes 1950.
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
                // Already owning the product counts as success for the caller, but it is not
                // reported as a new purchase.
                case StorePurchaseStatus.AlreadyPurchased:
                    this.DialogResult = true;
                    break;
            }
        }

        private void imgClose_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = false;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The flag is static on PaymentConfig, so it is shared with every other window that
            // writes it.
            PaymentConfig.noLongerDisplay = true;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            PaymentConfig.noLongerDisplay = false;
        }
    }
}
