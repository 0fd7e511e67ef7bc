/*
 * Shows one TorlaVex membership plan as a bindable item. When LoadedCommand runs, it derives the
 * plan title, a per-month or original-price caption, and whether that caption is struck through.
 * The owner sets ThisProduct before loading, and also Price for plans with buyCount 1 or 13 and
 * for QH360SEM renewals. Loaded reads these along with global payment settings and writes back
 * only to this item, except that the Lenovo intermodal path also refreshes
 * PaymentConfig.TimeRemaining. LoadUnTarget reruns the same derivation.
 */
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ScreenRecorderPlus.EasyPay.ViewModels.TorlaVex
{
    public class TorlaVexVipProductItemViewModel : ViewModelBase
    {
        /// <summary>
        /// 终身会员
        /// </summary>
        Visibility _isPermanentVip = Visibility.Collapsed;
        public Visibility IsPermanentVip
        {
            get
            {
                return _isPermanentVip;
            }
            set
            {
                _isPermanentVip = value;
                this.RaisePropertyChanged(() => IsPermanentVip);
            }
        }
        /// <summary>
        /// 体验会员
        /// </summary>
        Visibility _isTemporaryVip = Visibility.Collapsed;
        public Visibility IsTemporaryVip
        {
            get
            {
                return _isTemporaryVip;
            }
            set
            {
                _isTemporaryVip = value;
                this.RaisePropertyChanged(() => IsTemporaryVip);
            }
        }
        string _title;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                this.RaisePropertyChanged(() => Title);
            }
        }
        /// <summary>
        /// 会员介绍
        /// </summary>
        Visibility _isShowActiveContent = Visibility.Collapsed;
        public Visibility IsShowActiveContent
        {
            get
            {
                return _isShowActiveContent;
            }
            set
            {
                _isShowActiveContent = value;
                this.RaisePropertyChanged(() => IsShowActiveContent);
            }
        }
        Visibility _isShowSelectIcon = Visibility.Collapsed;
        public Visibility IsShowSelectIcon
        {
            get
            {
                return _isShowSelectIcon;
            }
            set
            {
                _isShowSelectIcon = value;
                this.RaisePropertyChanged(() => IsShowSelectIcon);
            }
        }
        /// <summary>
        /// 活动提示文案
        /// </summary>
        string _activePlanContent = "618特惠专享";
        public string ActivePlanContent
        {
            get 
            { 
                return _activePlanContent; 
            }
            set 
            {
                _activePlanContent = value;
                this.RaisePropertyChanged(() => ActivePlanContent);
            }
        }
        /// <summary>
        /// 原价
        /// </summary>
        string _activeContent;
        public string ActiveContent
        {
            get
            {
                return _activeContent;
            }
            set
            {
                _activeContent = value;
                this.RaisePropertyChanged(() => ActiveContent);
            }
        }
        /// <summary>
        /// 特权
        /// </summary>
        string _limitContent = "";
        public string LimitContent
        {
            get 
            {
                return _limitContent; 
            }
            set
            {
                _limitContent = value;
                this.RaisePropertyChanged(() => LimitContent);
            }
        }

        public bool IsByOnce { get; set; }
        string price_average;
        /// <summary>
        /// 价格描述
        /// </summary>
        public string Price_average
        {
            get => price_average;
            set
            {
                price_average = value;
                this.RaisePropertyChanged(() => Price_average);
            }
        }
        public bool IsUninstallWindow { get; set; }
        /// <summary>
        /// Set to either "None" or "Strikethrough"; each load resets it to "None", so only the
        /// branches below can strike the caption.
        /// </summary>
        string showDirLine;
        public string ShowDirLine
        {
            get => showDirLine;
            set
            {
                showDirLine = value;
                this.RaisePropertyChanged(() => ShowDirLine);
            }
        }
        string currencySymbol;
        public string CurrencySymbol
        {
            get => currencySymbol;
            set
            {
                currencySymbol = value;
                this.RaisePropertyChanged(() => CurrencySymbol);
            }
        }
        /// <summary>
        /// Expected as a number, optionally prefixed with "￥"; Loaded parses it with double.Parse
        /// for some plans, so any other text throws there.
        /// </summary>
        string price;
        public string Price
        {
            get => price;
            set
            {
                price = value;
                this.RaisePropertyChanged(() => Price);
            }
        }
        public RelayCommand LoadedCommand { get; private set; }
        /// <summary>
        /// Must be set before loading, because Loaded reads it without a null check. Its buyCount
        /// gives the month count for 3, 6, 12 and 24, while 1 and 13 take their own paths.
        /// </summary>
        public TorlaVexProductInfo ThisProduct { get; set; }
        /// <summary>
        /// These two images raise no change notification, so the view sees them only if they are
        /// assigned before it binds.
        /// </summary>
        public ImageSource AliQRSource { get; set; }
        
        public ImageSource WechatQRSource { get; set; }
        public TorlaVexVipProductItemViewModel()
        {
            LoadedCommand = new RelayCommand(Loaded);
        }
        void Loaded()
        {
            // buyCount is cast straight to the enum, so any count yields an enum value, which is
            // used only for the non-renewal title.
            TorlaVexPriceEnum priceType = (TorlaVexPriceEnum)(ThisProduct.buyCount);
            // Renewal plans take their title from the renewal service description, and any renewal
            // whose service name contains 周 is relabelled 7天.
            if (ThisProduct.isRenew)
            {
                Title = ThisProduct.productInfoRenew.subMerchantServiceDescription;
                if (ThisProduct.productInfoRenew.subMerchantServiceName.Contains("周"))
                {
                    Title = "7天";
                }
            }
            else
            {
                Title = Utils.GetDescription(priceType);
            }

            ShowDirLine = "None";
            // Every branch here ends with the select icon visible and the activity text collapsed.
            // The branches therefore differ only in whether PaymentConfig.TimeRemaining is
            // recomputed from EasyPayHelper.Double12EndTime, and the RandomUserRole "a" branch
            // leaves it as it was.
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal)
            {
                if ("a".Equals(EasyPayHelper.Double12ActiveRole))
                {
                    PaymentConfig.TimeRemaining = EasyPayHelper.SetLevenoUniConfigTimeSpan(EasyPayHelper.Double12EndTime);
                    if (PaymentConfig.TimeRemaining > new TimeSpan(0))
                    {
                        IsShowSelectIcon = Visibility.Visible;
                        IsShowActiveContent = Visibility.Collapsed;
                    }
                    else
                    {
                        IsShowSelectIcon = Visibility.Visible;
                        IsShowActiveContent = Visibility.Collapsed;
                    }
                }
                else if ("a".Equals(EasyPayHelper.RandomUserRole))
                {
                    IsShowSelectIcon = Visibility.Visible;
                    IsShowActiveContent = Visibility.Collapsed;
                }
                else
                {
                    PaymentConfig.TimeRemaining = EasyPayHelper.SetLevenoUniConfigTimeSpan(EasyPayHelper.Double12EndTime);
                    if (PaymentConfig.TimeRemaining > new TimeSpan(0))
                    {
                        IsShowSelectIcon = Visibility.Visible;
                        IsShowActiveContent = Visibility.Collapsed;
                    }
                    else
                    {
                        IsShowSelectIcon = Visibility.Visible;
                        IsShowActiveContent = Visibility.Collapsed;
                    }
                }
            }
            else
            {
                IsShowSelectIcon = Visibility.Visible;
                IsShowActiveContent = Visibility.Collapsed;
            }
           
            if (ThisProduct.buyCount == 3)
            {
                //三个月
                double avarage = ThisProduct.price / 3;
                // The monthly price is truncated, not rounded, to one decimal. For a price of
                // 89.9: 89.9 / 3 = 29.966…, times 10 gives 299.66, the int cast gives 299, and the
                // caption reads 29.9 per month. The 6, 12 and 24 branches repeat this with their
                // own divisors.
                int intAvage = (int)(avarage * 10);
                avarage = ((double)intAvage * 1.0) / 10;
                Price_average = $"仅需{avarage}元/月";
                // In Lenovo intermodal mode with Double12ActiveRole "a", the per-month caption is
                // replaced by a struck-through fixed original price; the 12-month branch does the
                // same with its own amount.
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal && "a".Equals(EasyPayHelper.Double12ActiveRole))
                {
                    Price_average = $"原价￥{45}   ";
                    ShowDirLine = "Strikethrough";
                }
            }
            else if (ThisProduct.buyCount == 6)
            {
                //半年
                double avarage = ThisProduct.price / 6;
                int intAvage = (int)(avarage * 10);
                avarage = ((double)intAvage * 1.0) / 10;
                Price_average = $"仅需{avarage}元/月";
            }
            else if (ThisProduct.buyCount == 12)
            {
                //年费
                double avarage = ThisProduct.price / 12;
                int intAvage = (int)(avarage * 10);
                avarage = ((double)intAvage * 1.0) / 10;
                Price_average = $"仅需{avarage}元/月";
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal && "a".Equals(EasyPayHelper.Double12ActiveRole))
                {
                    Price_average = $"原价￥{98}   ";
                    ShowDirLine = "Strikethrough";
                }
            }
            else if(ThisProduct.buyCount == 24)
            {
                //二年
                double avarage = ThisProduct.price / 24;
                int intAvage = (int)(avarage * 10);
                avarage = ((double)intAvage * 1.0) / 10;
                Price_average = $"仅需{avarage}元/月";
            }
            else if(ThisProduct.buyCount == 13)
            {
                ShowDirLine = "Strikethrough";
                // This branch and the one-off branch parse the Price string, not
                // ThisProduct.price, so Price has to be set before loading.
                string priceStr = price.Replace("￥", "");
                // The fixed original price needs Lenovo intermodal mode, a positive TimeRemaining
                // (possibly just recomputed above) and Double12ActiveRole "a". Otherwise the
                // original is shown as Price plus 200, so "￥98" gives "原价￥298".
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal && PaymentConfig.TimeRemaining > new TimeSpan(0) && "a".Equals(EasyPayHelper.Double12ActiveRole))
                {
                    double.Parse(priceStr);
                    Price_average = $"原价￥{99}   ";
                }
                else
                {
                    double originalPrice = double.Parse(priceStr) + 200;
                    Price_average = $"原价￥{originalPrice}   ";
                }
             }
            
            else if (ThisProduct.buyCount == 1)
            {
                // For example, a Price of "￥50" shows a struck-through original of about 60.
                ShowDirLine = "Strikethrough";
                double priceOfBefore = double.Parse(price.Replace("￥", "")) * 1.2;     //体验版 以正常价格的1.2倍 标识送的部分 用于对比突出广告效果
                Price_average = $"原价￥{priceOfBefore}";

                //混合循环模式下的 单次 购买的 描述（单次，7，15，30天，其他）
                if (ThisProduct.subject.Contains("单次"))
                {
                    // Overrides the title set earlier, whether it came from the enum or from the
                    // renewal description.
                    Title = "单次";
                }
            }

            //续费的描述是 续费30天，续费7天，所以单独处理
            if(ThisProduct.isRenew && PaymentConfig.ServicesPlatform == PayServicesPlatform.QH360SEM)
            {
                // Runs after the buyCount branches, so for QH360SEM renewals it replaces any
                // caption and strike-through set there.
                ShowDirLine = "Strikethrough";
                double priceOfBefore = double.Parse(price.Replace("￥", "")) * 1.2;     //体验版 以正常价格的1.2倍 标识送的部分 用于对比突出广告效果
                Price_average = $"原价￥{priceOfBefore}";
            }
        }
        /// <summary>
        /// Runs the same derivation as LoadedCommand without going through the command. Each call
        /// rewrites the title and captions, and on the Lenovo intermodal path also rewrites
        /// PaymentConfig.TimeRemaining.
        /// </summary>
        public void LoadUnTarget()
        {
            Loaded();
        }
    }
}
