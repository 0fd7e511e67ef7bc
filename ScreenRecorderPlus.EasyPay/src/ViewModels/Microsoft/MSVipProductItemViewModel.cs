/*
 * Shows one Microsoft Store product as a bindable list item, where each property raises a change
 * notification. When the view runs LoadedCommand, the item copies the product's title and picks
 * the price text to show. The owner sets ThisProduct, and IsOverflowVip where it matters, before
 * the command runs. Loaded reads them only once, so later changes to either do not update the
 * displayed texts.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows;
using Windows.Services.Store;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using ScreenRecorderPlus.EasyPay.Classes.Microsoft;
using Point = Windows.Foundation.Point;

namespace ScreenRecorderPlus.EasyPay.ViewModels.Microsoft
{
    public class MSVipProductItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Hidden by default, so the fixed US price in Loaded is used only when the owner has set
        /// this to Visible before loading.
        /// </summary>
        Visibility isOverflowVip = Visibility.Hidden;
        public Visibility IsOverflowVip
        {
            get
            {
                return isOverflowVip;
            }
            set
            {
                isOverflowVip = value;
                this.RaisePropertyChanged(() => IsOverflowVip);
            }
        }
        string monthPrice;
        public string MonthPrice
        {
            get
            {
                return monthPrice;
            }
            set
            {
                monthPrice = value;
                this.RaisePropertyChanged(() => MonthPrice);
            }
        }
        /// <summary>
        /// Must be assigned before LoadedCommand executes, because Loaded dereferences it without a
        /// null check.
        /// </summary>
        public StoreProduct ThisProduct { get; set; }
        string title;
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                this.RaisePropertyChanged(() => Title);
            }
        }
        public RelayCommand LoadedCommand { get; private set; }
        public MSVipProductItemViewModel()
        {
            LoadedCommand = new RelayCommand(Loaded);
        }

        /// <summary>
        /// The JSON parse runs outside the try block, so an exception from it leaves the command
        /// instead of reaching the fallback below.
        /// </summary>
        void Loaded()
        {
            Title = ThisProduct.Title;
            var product = JsonConvert.DeserializeObject<MircosoftStoreProductInfo>(ThisProduct.ExtendedJsonData);
            
            try
            {
                // RegionInfo.CurrentRegion follows the Windows region setting of the current user.
                // Region "US" with IsOverflowVip Visible shows the literal price; every other case
                // puts the store's whole formatted price into PriceInteger alone.
                if (RegionInfo.CurrentRegion.Name.ToUpper() == "US" && IsOverflowVip == Visibility.Visible)
                {
                    PriceInteger = $"$15.99";
                    
                }
                else
                {
                    PriceInteger = ThisProduct.Price.FormattedPrice;
                }

            }
            catch (Exception ex)
            {
                // On any failure the split price fields are emptied and the full formatted price
                // goes into PriceInteger, so the view still shows one complete price string.
                CurrencySymbol = "";
                PriceInteger = ThisProduct.Price.FormattedPrice;
                PriceDecimals = "";
                MonthPrice = "";
            }

        }


        string currencySymbol;
        public string CurrencySymbol
        {
            get
            {
                return currencySymbol;
            }
            set
            {
                currencySymbol = value;
                this.RaisePropertyChanged(() => CurrencySymbol);
            }
        }
        string priceInteger;
        public string PriceInteger
        {
            get
            {
                return priceInteger;
            }
            set
            {
                priceInteger = value;
                this.RaisePropertyChanged(() => PriceInteger);
            }
        }
        string priceDecimals;
        public string PriceDecimals
        {
            get
            {
                return priceDecimals;
            }
            set
            {
                priceDecimals = value;
                this.RaisePropertyChanged(() => PriceDecimals);
            }
        }
    }
}
