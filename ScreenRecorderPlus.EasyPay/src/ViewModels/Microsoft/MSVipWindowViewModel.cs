/*
 * Backs the Microsoft Store VIP window. The window's Loaded command fills VipProducts once from
 * the store subscriptions, selects and highlights the first product, and switches the button text
 * when the user is already VIP. The buy command requests a store purchase of the selected product
 * while the window's loading grid is visible. It reports success through EasyPayHelper callbacks
 * and closes the dialog on success or when the product is already owned. Both methods change
 * ThisWindow directly, so the view model needs the window passed in at construction.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.Microsoft;
using ScreenRecorderPlus.EasyPay.Views.Microsoft;
using System;
using ScreenRecorderPlus.Core.Helpers;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Interop;
using Windows.Services.Store;

namespace ScreenRecorderPlus.EasyPay.ViewModels.Microsoft
{
    public class MSVipWindowViewModel: ViewModelBase
    {
        #region Field

        /// <summary>
        /// Starts Collapsed and becomes Visible in Loaded only when the user is already VIP.
        /// </summary>
        Visibility buyIsEnable = Visibility.Collapsed;
        string buyNow = LanguageHelper.GetValue("OpenVIP");

        /// <summary>
        /// Backing field of SelectedProduct; writing it directly skips the PropertyChanged
        /// notification.
        /// </summary>
        public MSVipProductItemViewModel selectedProduct;


        #endregion

        #region  Property
        public Visibility BuyIsEnable
        {
            get => buyIsEnable;
            set
            { 
                buyIsEnable = value;
                RaisePropertyChanged(() => BuyIsEnable);
            }
        }
        public string BuyNow
        {
            get => buyNow;
            set
            {
                buyNow = value;
                RaisePropertyChanged(() => BuyNow);
            }
        }
        /// <summary>
        /// Vip商品列表
        /// </summary>
        public ObservableCollection<MSVipProductItemViewModel> VipProducts { get; set; }
        /// <summary>
        /// 选中的商品项
        /// </summary>
        public MSVipProductItemViewModel SelectedProduct
        {
            get => selectedProduct;
            set
            {
                selectedProduct = value;
                RaisePropertyChanged(() => SelectedProduct);
            }
        }
        /// <summary>
        /// Vip页面加载事件命令
        /// </summary>
        public RelayCommand LoadedCommand { get; private set; }
        /// <summary>
        /// 购买按钮命令
        /// </summary>
        public RelayCommand  BuyCommand { get; private set; }
        /// <summary>
        /// vip窗口
        /// </summary>
        public RevisonNewMSVipWindow ThisWindow { get; set; }

        #endregion

        public MSVipWindowViewModel(RevisonNewMSVipWindow thisWindow)
        {
            this.ThisWindow = thisWindow;
            VipProducts = new ObservableCollection<MSVipProductItemViewModel>();
            LoadedCommand = new RelayCommand(Loaded);
            BuyCommand = new RelayCommand(BuyAsync);
        }

        async void BuyAsync()
        {

            // An existing VIP skips the purchase entirely, before any loading indicator or
            // analytics event.
            if (EasyPayHelper.IsVip == true)
            {
                return;
            }
            EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-Vip页面-立即购买");
            // Hands the window's Win32 handle to StoreHelper before the purchase request; the
            // handle is zero if the window has not been shown yet.
            StoreHelper.InitOwernWindow(new WindowInteropHelper(ThisWindow).Handle);
            StorePurchaseResult result = null;
            ThisWindow.loadingGd.Visibility = Visibility.Visible;
            // When nothing is selected or the item has no store product, no purchase is made and
            // the loading grid is simply hidden again.
            if (SelectedProduct?.ThisProduct != null)
            {
                //发起购买
               result = await SelectedProduct.ThisProduct.RequestPurchaseAsync();
                string msg= string.Empty;
                // The extended error is shown before the status is examined, so a failed purchase
                // can show this message and then a status message as well.
                if (result.ExtendedError != null)
                {
                    MessageBox.Show(result.ExtendedError.Message);
                }
                switch (result.Status)
                {
                    case StorePurchaseStatus.Succeeded:
                        // The amount is sent in hundredths of the store price, truncated by the
                        // int cast; for example a price of 12.5 becomes 1250.
                        EasyPayHelper.ReportPurchase?.Invoke(Utils.GetMicroSoftStoreProductKind(SelectedProduct.ThisProduct),(int)(Utils.GetStoreProductAmount(SelectedProduct.ThisProduct)*100), this.SelectedProduct.ThisProduct.Price.CurrencyCode,"microsoft", null, true, false);
                        EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-Vip页面-购买成功");
                        switch (Utils.GetMicroSoftStoreProductKind(SelectedProduct.ThisProduct))
                        {
                            case 1:
                                //月
                                EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-Vip页面-月购买成功");
                                break;
                            case 3:
                                //季
                                EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-Vip页面-季购买成功");
                                break;
                            case 6:
                                //半年
                                EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-Vip页面-半年购买成功");
                                break;
                            case 12:
                                //年
                                EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-Vip页面-年购买成功");
                                break;
                            case 13:
                                //永久
                                EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-Vip页面-永久购买成功");
                                break;
                            default:
                                break;
                        }
                            // Setting DialogResult closes a window opened with ShowDialog and
                            // returns true to its caller.
                            ThisWindow.DialogResult = true;
                        break;
                    case StorePurchaseStatus.ServerError:
                        MessageBox.Show("ServerError");
                        break;
                    case StorePurchaseStatus.NetworkError:
                        MessageBox.Show("NetworkError");
                        break;
                    // An already owned product also closes the dialog with true, but sends no
                    // purchase report or analytics event.
                    case StorePurchaseStatus.AlreadyPurchased:
                        ThisWindow.DialogResult = true;
                        break;
                }
            }
            ThisWindow.loadingGd.Visibility = Visibility.Collapsed;
        }

        async void Loaded()
        {
            EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-VIP页面");
            ThisWindow.loadingGd.Visibility = Visibility.Visible;
            try
            {
                // The guard keeps a second Loaded event from adding the products again, and it
                // skips loading when StoreHelper has no store context.
                if (VipProducts.Count == 0 && StoreHelper.storeContext != null)
                {
                    // Any exception from the store query is swallowed, and products added before
                    // it stay in the list.
                    foreach (var product in (await StoreHelper.GetAppSubscribes()).Values)
                    {
                        VipProducts.Add(new MSVipProductItemViewModel { ThisProduct = product });
                    }
                }
            }
            catch (Exception)
            {
            }
            if (VipProducts.Count > 0)
            {
                // The first product is reselected each time Loaded runs, replacing any earlier
                // choice.
                SelectedProduct = VipProducts[0];
                VipProducts[0].IsOverflowVip = Visibility.Visible;
            }

            //验证商品权限
            if (EasyPayHelper.IsVip == true)
            {
                BuyNow = LanguageHelper.GetValue("AlreadyPurchase");
                BuyIsEnable = Visibility.Visible;
            }

           
            ThisWindow.loadingGd.Visibility = Visibility.Collapsed;
        }
    }
}
