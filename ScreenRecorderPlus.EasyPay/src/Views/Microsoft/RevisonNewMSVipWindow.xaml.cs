/*
 * Code-behind for the Microsoft Store VIP purchase window. The constructor picks a US or general
 * layout from the current region. Loaded events of the window and of each product item run their
 * view models' LoadedCommand. Picking a price updates the buy button caption and sends a tracking
 * event for the product kind, and closing passes through a retention check before the window
 * closes.
 */
using HandyControl.Controls;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.Tool;
using ScreenRecorderPlus.EasyPay.ViewModels;
using ScreenRecorderPlus.EasyPay.ViewModels.Microsoft;
using System;
using ScreenRecorderPlus.Core.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Windows.ApplicationModel.Store.Preview;
using Windows.Services.Store;

namespace ScreenRecorderPlus.EasyPay.Views.Microsoft
{
    /// <summary>
    /// RevisonNewMSVipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RevisonNewMSVipWindow : System.Windows.Window
    {
        #region ctor
        public RevisonNewMSVipWindow()
        {
            this.InitializeComponent();
            // The region name is upper-cased before the comparison, so any casing of "US" selects
            // the US layout.
            if (System.Globalization.RegionInfo.CurrentRegion.Name.ToUpper() == "US")
            {
                this.gdNormal.Visibility = Visibility.Collapsed;
                this.gdUs.Visibility = Visibility.Visible;

                if (DateTime.Today < new DateTime(2021, 11, 2))
                {
                    // The extra holiday panel appears only for US users before the fixed cutoff in
                    // the condition.
                    this.gdHalloween.Visibility = Visibility.Visible;
                    return;
                }
            }
            else
            {
                this.gdNormal.Visibility = Visibility.Visible;
                this.gdUs.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        /// <summary>
        /// Does nothing when the DataContext is not an MSVipWindowViewModel.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as MSVipWindowViewModel)?.LoadedCommand.Execute(null);
        }

        /// <summary>
        /// Each list item forwards its own Loaded event to its item view model.
        /// </summary>
        private void Item_Loaded(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as MSVipProductItemViewModel)?.LoadedCommand.Execute(null);
        }

        private void CloseWindow(object sender, MouseButtonEventArgs e)
        {
            #region Vip挽留弹窗
            // All four conditions must hold: the opt-out flag is off, the user is not VIP, the new
            // config file exists and the old one does not.
            if (!PaymentConfig.noLongerDisplay && !EasyPayHelper.IsVip && System.IO.File.Exists(PaymentConfig.newConfigPath) && !System.IO.File.Exists(PaymentConfig.oldConfigPath))
            {
                #region
                StoreProduct firstvip = null;
                if (EasyPayHelper.IsVip && firstvip != null)
                {
                    if (System.Globalization.RegionInfo.CurrentRegion.Name.ToUpper() == "US")
                    {
                        var window = new MSPermanentVipWindowUS(firstvip) { Owner = this };
                        window.ShowDialog();
                        this.DialogResult = window.DialogResult.Value;
                    }
                    else
                    {
                        var window = new MSPermanentVipWindow(firstvip) { Owner = this };
                        window.ShowDialog();
                        this.DialogResult = window.DialogResult.Value;
                    }
                }
                #endregion
            }
            #endregion
            // The window closes on every path, whether or not a retention window was shown.
            this.Close();
        }
        private void lbPrice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes that only remove items are ignored.
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            // The caption is set only for non-VIP users on the main view model; it joins the
            // localized "OpenVIP" text and the formatted price with two spaces.
            if (!EasyPayHelper.IsVip && this.DataContext is MSVipWindowViewModel)
            {
                this.btnBuy.Content = LanguageHelper.GetValue("OpenVIP") + "  " + (e.AddedItems[0] as MSVipProductItemViewModel)?.ThisProduct.Price.FormattedPrice;
            }
            // Only the first added item is classified. Kinds outside the four cases below send no
            // tracking event.
            switch ((MicroSoftStoreProductKind)Utils.GetMicroSoftStoreProductKind((e.AddedItems[0] as MSVipProductItemViewModel)?.ThisProduct))
            {
                case MicroSoftStoreProductKind.OneMonth:
                    EasyPayHelper.SendNewDataBuriedPoint?.Invoke($"录屏-Vip页面-月");
                    break;
                case MicroSoftStoreProductKind.ThreeMonths:
                    EasyPayHelper.SendNewDataBuriedPoint?.Invoke($"录屏-Vip页面-季");
                    break;
                case MicroSoftStoreProductKind.AnumYear:
                    EasyPayHelper.SendNewDataBuriedPoint?.Invoke($"录屏-Vip页面-年");
                    break;
                case MicroSoftStoreProductKind.Permanent:
                    EasyPayHelper.SendNewDataBuriedPoint?.Invoke($"录屏-Vip页面-永久");
                    break;
            }
        }
    }
}
