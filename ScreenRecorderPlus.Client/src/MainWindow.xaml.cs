/*
 * Main window of the screen recorder. It wires payment and login events to UI updates and
 * analytics reports, runs the startup sequence (login check, remote experiment and price settings,
 * launch report) and switches the panels below the recording controls. The constructor subscribes
 * handlers to EasyPayHelper events, starts DoLogin without awaiting it, and starts a background
 * loop that matches paid orders against locally stored ones every three seconds. Both the payment
 * events and that loop report through ReportPurchase and ReportSemBD. One-time steps such as the
 * install funnel and the exit feedback are guarded by settings flags that are saved once set, so
 * they stay done on later launches.
 */
namespace ScreenRecorderPlus.Client
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;
    using GalaSoft.MvvmLight.Messaging;
    using GoogleAnalysis.Shared;
    using HandyControl.Data;
    using NetPowAnalysisUnite;
    using NetPow_UserFeedBack;
    using ScreenRecorderPlus.Client.Classes;
    using ScreenRecorderPlus.Client.Classes.ABTest;
    using ScreenRecorderPlus.Client.Classes.ABTest.Price;
    using ScreenRecorderPlus.Client.Classes.ABTest.SemData;
    using ScreenRecorderPlus.Client.Classes.LocatConfig;
    using ScreenRecorderPlus.Client.Classes.NetPowHelp;
    using ScreenRecorderPlus.Client.ViewModels;
    using ScreenRecorderPlus.Client.Views;
    using ScreenRecorderPlus.Client.Views.Tools;
    using ScreenRecorderPlus.Core.Classes;
    using ScreenRecorderPlus.Core.Configs;
    using ScreenRecorderPlus.Core.Helpers;
    using ScreenRecorderPlus.Core.Utils;
    using ScreenRecorderPlus.EasyPay;
    using ScreenRecorderPlus.EasyPay.Classes;
    using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
    using ScreenRecorderPlus.EasyPay.Configs;

    /// <summary>
    /// MainWindow.xaml 的交互逻辑

    /// </summary>

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Registers this window as the shared Main view before any handler can run, then routes
        /// EasyPayHelper callbacks to this window. ContactUs passes null event args, which
        /// btnCustomerHelper_Click does not read.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();
            ViewSingletonProvider.GetInstance.Main = this;
            EasyPayHelper.LoginStatusChanged += this.LoginStatusChanged;
            EasyPayHelper.VipStatusChanged += this.VipStatusChanged;
            EasyPayHelper.SendNewDataBuriedPoint += this.SendNewDataBuriedPoint;
            EasyPayHelper.ReportPurchase += this.ReportPurchase;
            EasyPayHelper.SendBDSemDelegate += this.ReportSemBD;
            EasyPayHelper.SendSuccessPurchase += this.SendSuccessPurchaseCompletPoint;
            EasyPayHelper.ShowVideoLibrary = App.Locator.MainWindowViewModel.ShowWindowBottom;
            EasyPayHelper.ContactUs = () => this.btnCustomerHelper_Click(this, null);
            this.Loaded += this.MainWindow_Loaded;
            // The returned task is not awaited, so the constructor continues while the login check
            // and startup reporting run asynchronously.
            this.DoLogin();

            // 默认设置为10次
            EasyPayHelper.PollingTimes = 10;
            // The running assembly's version is handed to the payment configuration as its package
            // version code.
            PaymentConfig.Lantanex_AUTH_PackageVersionCode = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // 每隔3秒轮询一次订单信息
            this.PollOrderInformation();
        }

        /// <summary>
        /// When DXGI capture is unsupported, compatible mode is switched on and persisted so later
        /// launches use it too. The customer-help button is hidden in the UWP environment.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this.CanUseDxgi())
            {
                SettingConfigSingletonProvider.GetInstance.IsCompatibleMode = true;
                SettingConfigSingletonProvider.GetInstance.SaveConfig();
            }
            if(EnvironmentHelper.IsUWPEnvironment)
            {
                this.btnCustomerHelper.Visibility = Visibility.Collapsed;
            }
        }

        private bool CanUseDxgi()
        {
            return DxgiHelper.IsSupportDxgi();
        }

        /// <summary>
        /// The login state is awaited first, so every later step sees the current NPUser and VIP
        /// state. Remote settings and analytics reporting follow, and each branch depends on
        /// PaymentConfig.ServicesPlatform.
        /// </summary>
        public async Task DoLogin()
        {
            await EasyPayHelper.CheckLoginState();

            bool isFirst = SettingConfigSingletonProvider.GetInstance.IsFirst;
            var installTime = EasyPay.Classes.Utils.GetInstallTime();
            var updateTime = EasyPay.Classes.Utils.GetUpdateTime();

            // Only these eight platforms load the A/B and price configuration. Any exception
            // inside is discarded so the launch report below still goes out.
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.ScreenPlus || PaymentConfig.ServicesPlatform == PayServicesPlatform.DTUS ||
                PaymentConfig.ServicesPlatform == PayServicesPlatform.ScreenPlusB360 || PaymentConfig.ServicesPlatform == PayServicesPlatform.ScreenPlusBD ||
                PaymentConfig.ServicesPlatform == PayServicesPlatform.Google || PaymentConfig.ServicesPlatform == PayServicesPlatform.ScreenPlusTX ||
                PaymentConfig.ServicesPlatform == PayServicesPlatform.ScreenPlusLX || PaymentConfig.ServicesPlatform == PayServicesPlatform.PlatBussiness)
            {
                try
                {
                    // SEM data is fetched only for ScreenPlus, DTUS, ScreenPlusB360 and
                    // PlatBussiness, and SemDataGet itself then acts only for ScreenPlus and
                    // ScreenPlusB360.
                    if (PaymentConfig.ServicesPlatform != PayServicesPlatform.ScreenPlusBD && PaymentConfig.ServicesPlatform != PayServicesPlatform.Google &&
                        PaymentConfig.ServicesPlatform != PayServicesPlatform.ScreenPlusTX && PaymentConfig.ServicesPlatform != PayServicesPlatform.ScreenPlusLX)
                    {
                        this.SemDataGet();
                    }

                    ABTest aBTest = new ABTest();
                    // The A/B test calls ActiveShowAction when it decides to show its active UI.
                    aBTest.SureDelegate += new ABTest.ActiveDelegate(this.ActiveShowAction);
                    aBTest.ABRouleConfig();
                    new RenewConfig().ABRouleConfig();
                    // Price configuration is loaded on a separate task and is not waited for.
                    this.GetCloudPriceConfig();
                }
                catch (Exception) { }
            }

            var appVer = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // The payment platform is mapped to the analytics platform by enum member name.
            // Enum.Parse throws if DataServicesPlatform has no member with the same name.
            NetPowAnalysisManager.ReportAppLaunch(PaymentConfig.PACKAGE_NAME, appVer, (DataServicesPlatform)Enum.Parse(typeof(DataServicesPlatform), PaymentConfig.ServicesPlatform.ToString()), installTime, updateTime, PaymentConfig.PACKAGE_NAME, EasyPayHelper.IsVip, true);
            // This is read before the install funnel below sets IsFirstActive, so on a first
            // launch it holds the value from before this start.
            EasyPayHelper.IsFirstEnterVIP = SettingConfigSingletonProvider.GetInstance.IsFirstActive;
            ABTestModel model = new ABTestModel();
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.ScreenPlus || PaymentConfig.ServicesPlatform == PayServicesPlatform.ScreenPlusB360)
            {
                EasyPayHelper.PriceType = LocationConfig.GetDifferentExePriceBuess();
                NetPowAnalysisHelp.GetBDToken();
                // IsFirstActive is still unset here on a first launch, so the SEM report is told
                // this is the first activation.
                model = NetPowAnalysisHelp.SendSEMAnalyData(BDConvertType.ExeDown, SettingConfigSingletonProvider.GetInstance.IsFirstActive);

                // Each non-empty attribution field of the SEM result is added to the header
                // dictionary, and every entry is then registered as user info for later analytics
                // events. Empty fields are skipped rather than sent as blank values.
                if (model != null)
                {
                    var dict = ABTest.HeaderDic();

                    if (!string.IsNullOrEmpty(model.keywordId))
                    {
                        dict.Add("kid", model.keywordId);
                    }

                    if (!string.IsNullOrEmpty(model.downExeName))
                    {
                        dict.Add("downExexName", model.downExeName);
                    }

                    if (!string.IsNullOrEmpty(model.planid))
                    {
                        dict.Add("planid", model.planid);
                    }

                    if (!string.IsNullOrEmpty(model.creativeid))
                    {
                        dict.Add("creativeid", model.creativeid);
                    }

                    if (!string.IsNullOrEmpty(model.groupid))
                    {
                        dict.Add("groupid", model.groupid);
                    }

                    if (!string.IsNullOrEmpty(model.qhclickid))
                    {
                        dict.Add("qhclickid", model.qhclickid);
                    }

                    if (!string.IsNullOrEmpty(model.pageVersion))
                    {
                        dict.Add("pageVersion", model.pageVersion);
                    }

                    foreach (string key in dict.Keys)
                    {
                        string value = dict[key];
                        NetPowAnalysisManager.AddUserInfoKeyValue(key, value);
                    }
                }
            }
            else if (PaymentConfig.ServicesPlatform == PayServicesPlatform.DTUS || PaymentConfig.ServicesPlatform == PayServicesPlatform.PlatBussiness)
            {
                // These platforms send only the common header values, without the SEM fields;
                // failures are discarded.
                try
                {
                    var dict = ABTest.HeaderDic();
                    foreach (string key in dict.Keys)
                    {
                        string value = dict[key];
                        NetPowAnalysisManager.AddUserInfoKeyValue(key, value);
                    }
                }
                catch (Exception) { }
            }

            // The tracking id depends on IsTorlavexService. Exceptions are routed to that property
            // with the given app label.
            NetPowAnalysisManager.RegisterThrowExceptionToGA(PaymentConfig.IsTorlavexService ? "UA-000000000-3" : "UA-000000000-5", "录屏软件");
            AnalysisServices.SendNewDataBuriedPoint("录屏-启动", ViewSingletonProvider.GetInstance.GroupName);

            // Runs only when IsFirstActive is still false. It sends the three install steps under
            // one event name, followed by a callback event carrying the install time.
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.ScreenPlus || PaymentConfig.ServicesPlatform == PayServicesPlatform.ScreenPlusB360)
            {
                if (!SettingConfigSingletonProvider.GetInstance.IsFirstActive)
                {
                    List<KeyValuePair<string, object>> kalist = new List<KeyValuePair<string, object>>
                    {
                        new KeyValuePair<string, object>("state", "安装成功"),
                    };
                    NetPowAnalysisManager.ReportCustomEvent("安装过程", kalist);

                    List<KeyValuePair<string, object>> kalist1 = new List<KeyValuePair<string, object>>
                    {
                        new KeyValuePair<string, object>("state", "点击启动按钮"),
                    };
                    NetPowAnalysisManager.ReportCustomEvent("安装过程", kalist1);

                    List<KeyValuePair<string, object>> kalist2 = new List<KeyValuePair<string, object>>
                    {
                        new KeyValuePair<string, object>("state", "成功启动软件"),
                    };
                    NetPowAnalysisManager.ReportCustomEvent("安装过程", kalist2);

                    List<KeyValuePair<string, object>> kalist3 = new List<KeyValuePair<string, object>>
                    {
                        new KeyValuePair<string, object>("active_time", installTime),
                    };

                    NetPowAnalysisManager.ReportCustomEvent("np_callback_event", kalist3);
                    // The install funnel is reported once: the flag is kept for later starts.
                    SettingConfigSingletonProvider.GetInstance.IsFirstActive = true;
                    SettingConfigSingletonProvider.GetInstance.SaveConfig();
                }
            }
        }

        /// <summary>
        /// Reports a purchase to analytics and, for attributed installs, as a SEM conversion. A
        /// missing order number becomes a new GUID in "N" format, which is 32 hex digits without
        /// hyphens, so the report always has an id. A missing payment source defaults to
        /// "directpurchase".
        /// </summary>
        private void ReportPurchase(int category, int amount, string unit, string channel, string orderNo, bool suc, bool isOnceBuy)
        {
            if (orderNo == null)
            {
                orderNo = Guid.NewGuid().ToString("N");
            }

            if (ViewSingletonProvider.GetInstance.SourcePayment == null)
            {
                ViewSingletonProvider.GetInstance.SourcePayment = "directpurchase";
            }

            NetPowAnalysisManager.ReportPurchase((NetPowAnalysis.MsgModels.PurchaseCategory)category, amount, unit, channel, orderNo, suc, ViewSingletonProvider.GetInstance.SourcePayment);
            this.SendNewDataBuriedPoint("录屏-Vip页面-购买成功");

            // With test group "b" on ScreenPlusB360 no SEM purchase conversion is sent; every
            // other combination reaches ReportSemBD, which still acts only on ScreenPlus and
            // ScreenPlusB360.
            if ("b".Equals(EasyPayHelper.AbQHTest))
            {
                if (PaymentConfig.ServicesPlatform != PayServicesPlatform.ScreenPlusB360)
                {
                    this.ReportSemBD(BDConvertType.DownPurchase, orderNo);
                }
            }
            else
            {
                ReportSemBD(BDConvertType.DownPurchase, orderNo);
            }

            // Tells listeners on the "CloseSaveVideoLimit" token that the purchase went through.
            Messenger.Default.Send("1", "CloseSaveVideoLimit");
        }

        private void SendNewDataBuriedPoint(string obj)
        {
            AnalysisServices.SendNewDataBuriedPoint(obj, ViewSingletonProvider.GetInstance.GroupName);
        }

        /// <summary>
        /// The SEM conversion is sent first for every type. Afterwards, ExeDown, VIPPage, Login and
        /// Feedback each add a custom event with value "1". Start and any unlisted type send only
        /// the SEM data. Platforms other than ScreenPlus and ScreenPlusB360 send nothing, and
        /// exceptions are discarded.
        /// </summary>
        private void ReportSemBD(BDConvertType obj, string orderNo = "")
        {
            try
            {
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.ScreenPlus || PaymentConfig.ServicesPlatform == PayServicesPlatform.ScreenPlusB360)
                {
                    NetPowAnalysisHelp.SendSEMAnalyData(obj, false, orderNo);

                    List<KeyValuePair<string, object>> kalist = new List<KeyValuePair<string, object>>();
                    switch (obj)
                    {
                        case BDConvertType.Start:
                            break;
                        case BDConvertType.ExeDown:
                            kalist.Add(new KeyValuePair<string, object>("Active", "1"));
                            NetPowAnalysisManager.ReportCustomEvent("Active", kalist);
                            break;
                        case BDConvertType.VIPPage:
                            kalist.Add(new KeyValuePair<string, object>("VIPVisit", "1"));
                            NetPowAnalysisManager.ReportCustomEvent("VIPVisit", kalist);
                            break;
                        case BDConvertType.Login:
                            kalist.Add(new KeyValuePair<string, object>("Login", "1"));
                            NetPowAnalysisManager.ReportCustomEvent("UserLogin", kalist);
                            break;
                        case BDConvertType.Feedback:
                            kalist.Add(new KeyValuePair<string, object>("Feedback", "1"));
                            NetPowAnalysisManager.ReportCustomEvent("Feedback", kalist);
                            break;
                    }
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Forwards a purchase-completion event with its status and reason under the keys "statue"
        /// and "reson", spelled exactly as the receiving side expects them.
        /// </summary>
        private void SendSuccessPurchaseCompletPoint(string eventName, string statue, string reson)
        {
            try
            {
                List<KeyValuePair<string, object>> kalist = new List<KeyValuePair<string, object>>();
                kalist.Add(new KeyValuePair<string, object>("statue", statue));
                kalist.Add(new KeyValuePair<string, object>("reson", reson));
                NetPowAnalysisManager.ReportCustomEvent(eventName, kalist);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// EasyPayHelper may raise this off the UI thread; SetDisplay marshals to the dispatcher
        /// before touching controls.
        /// </summary>
        private void VipStatusChanged()
        {
            this.SetDisplay();
            NetPowAnalysisManager.NotifyVipChanged(EasyPayHelper.IsVip);
        }

        private void LoginStatusChanged()
        {
            this.SetLoginDisplay();
        }

        /// <summary>
        /// The call resolves to Window.DragMove. That method throws when the left button is not
        /// pressed, so the exception is discarded.
        /// </summary>
        private void DragMove(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// The mask covers the window while dialogs are open. The feedback prompt runs once per
        /// installation, and never on ScreenPlusHW. Its level is 2 for VIPs, 1 when TimeRemaining
        /// is below minus two days, and 0 otherwise. For example, -3 days gives 1 and -1 day gives
        /// 0.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.gdMask.Visibility = Visibility.Visible;
            if (PaymentConfig.ServicesPlatform != PayServicesPlatform.ScreenPlusHW && !SettingConfigSingletonProvider.GetInstance.IsFeedBack)
            {
                FeedBackResult feedback = null;
                if (EasyPayHelper.IsVip)
                {
                    feedback = FeedBackService.Instance.ShowFeedBackWindows(2);
                }
                else if (PaymentConfig.TimeRemaining < TimeSpan.FromDays(-2))
                {
                    feedback = FeedBackService.Instance.ShowFeedBackWindows(1);
                }
                else
                {
                    feedback = FeedBackService.Instance.ShowFeedBackWindows(0);
                }

                if (feedback != null)
                {
                    NetPowAnalysisManager.ReportCustomEvent("FeedBack", new List<KeyValuePair<string, object>>
                    {
                        new KeyValuePair<string, object>("CustomKind", feedback.CustomKind),
                        new KeyValuePair<string, object>("Evalution", feedback.Evaluation),
                        new KeyValuePair<string, object>("ContactNo", feedback.ContactNo),
                    });
                }

                // The flag is set even when the user dismissed the prompt and feedback is null, so
                // the prompt is not shown again.
                SettingConfigSingletonProvider.GetInstance.IsFeedBack = true;
                SettingConfigSingletonProvider.GetInstance.SaveConfig();
            }

            AskWhenExit aw = new AskWhenExit()
            {
                Owner = this,
            };
            aw.ShowDialog();
            this.gdMask.Visibility = Visibility.Collapsed;
            // A null DialogResult counts as false, so closing the question dialog any other way
            // hides the window instead of exiting.
            if (aw.DialogResult.GetValueOrDefault())
            {
                this.ExitApp();
                return;
            }

            this.Hide();
        }

        /// <summary>
        /// Exit is refused while the recorder is not Stopped. In that case the window is brought
        /// back into view and a message tells the user to stop recording first.
        /// </summary>
        private void ExitApp()
        {
            MainWindowViewModel viewModel = this.DataContext as MainWindowViewModel;
            if (viewModel != null && viewModel.GetRecorder != null)
            {
                if (viewModel.GetRecorder.Status != RecordStatus.Stopped)
                {
                    this.Show();
                    if (this.Visibility != Visibility.Visible)
                    {
                        this.Visibility = Visibility.Visible;
                    }

                    MesgBox.ShowDialog(LanguageHelper.GetValue("CloseAfterStopRecoding"), this);
                    return;
                }
            }

            ViewSingletonProvider.GetInstance.Floating?.Close();
            // Disposing the notification icon removes it from the tray before shutdown; otherwise
            // it can linger after the process ends.
            this.nIcon.Dispose();
            Application.Current.Shutdown();
        }

        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void SelectRecordMode(object sender, MouseButtonEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-首页-选择录制模式", ViewSingletonProvider.GetInstance.GroupName);
            this.popupRecordMode.IsOpen = true;
        }

        private void SelectRecordAudioMode(object sender, MouseButtonEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-首页-选择音频", ViewSingletonProvider.GetInstance.GroupName);
            this.popupRecordAudioMode.IsOpen = true;
        }

        private void SelectRecordFormat(object sender, MouseButtonEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-首页-选择格式", ViewSingletonProvider.GetInstance.GroupName);
            this.popupRecordFormat.IsOpen = true;
        }

        /// <summary>
        /// The four panel toggles are mutually exclusive. Clearing the others fires their Unchecked
        /// handlers while this one is already checked, so they return early instead of shrinking
        /// the window to 290. The height is then set to 620 or 670. The video list is reloaded
        /// every time the library opens.
        /// </summary>
        private void tbtnMediaLib_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-首页-媒体库", ViewSingletonProvider.GetInstance.GroupName);
            AnalysisServices.SendNewDataBuriedPoint("录屏-媒体库页面", ViewSingletonProvider.GetInstance.GroupName);
            this.mediaLibPage.Visibility = Visibility.Visible;
            this.tbtnSetting.IsChecked = false;
            this.tbtnMore.IsChecked = false;
            this.btnComplaint.IsChecked = false;
            this.Height = PaymentConfig.IsTorlavexService ? 620 : 670;
            App.Locator.MediaLibraryPageViewModel.GetVideoFiles();
        }

        /// <summary>
        /// The window collapses to its compact 290 height only when no other panel toggle is still
        /// checked.
        /// </summary>
        private void tbtnMediaLib_Unchecked(object sender, RoutedEventArgs e)
        {
            this.mediaLibPage.Visibility = Visibility.Collapsed;
            if (this.tbtnSetting.IsChecked == true
                || this.tbtnMore.IsChecked == true
                || this.btnComplaint.IsChecked == true)
            {
                return;
            }

            this.Height = 290;
        }

        private void tbtnSetting_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-首页-设置", ViewSingletonProvider.GetInstance.GroupName);
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面", ViewSingletonProvider.GetInstance.GroupName);
            this.settingPage.Visibility = Visibility.Visible;
            this.tbtnMediaLib.IsChecked = false;
            this.tbtnMore.IsChecked = false;
            this.btnComplaint.IsChecked = false;
            // The language selector is hidden on the settings page when IsTorlavexService is set.
            if (PaymentConfig.IsTorlavexService)
            {
                // The language selector is hidden when IsTorlavexService is set.
                this.settingPage.comboBoxLanguage.Visibility = Visibility.Collapsed;
            }

            this.Height = PaymentConfig.IsTorlavexService ? 620 : 670;
        }

        private void tbtnSetting_Unchecked(object sender, RoutedEventArgs e)
        {
            this.settingPage.Visibility = Visibility.Collapsed;
            if (this.tbtnMediaLib.IsChecked == true
                || this.tbtnMore.IsChecked == true
                || this.btnComplaint.IsChecked == true)
            {
                return;
            }

            this.Height = 290;
        }

        private void tbtnMore_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-首页-更多", ViewSingletonProvider.GetInstance.GroupName);
            AnalysisServices.SendNewDataBuriedPoint("录屏-更多页面", ViewSingletonProvider.GetInstance.GroupName);
            this.companyInfo.Visibility = Visibility.Visible;
            this.tbtnMediaLib.IsChecked = false;
            this.tbtnSetting.IsChecked = false;
            this.btnComplaint.IsChecked = false;
            this.Height = PaymentConfig.IsTorlavexService ? 620 : 670;
        }

        private void tbtnMore_Unchecked(object sender, RoutedEventArgs e)
        {
            this.companyInfo.Visibility = Visibility.Collapsed;
            if (this.tbtnMediaLib.IsChecked == true
                || this.tbtnSetting.IsChecked == true
                || this.btnComplaint.IsChecked == true)
            {
                return;
            }

            this.Height = 290;
        }

        /// <summary>
        /// The complaint panel follows the same exclusive-toggle rule as the other three panels.
        /// SetDisplay shows its button only to VIPs.
        /// </summary>
        private void tbtnComplaint_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-首页-投诉建议", ViewSingletonProvider.GetInstance.GroupName);
            AnalysisServices.SendNewDataBuriedPoint("录屏-投诉建议", ViewSingletonProvider.GetInstance.GroupName);
            this.complaintControl.Visibility = Visibility.Visible;
            this.tbtnMediaLib.IsChecked = false;
            this.tbtnMore.IsChecked = false;
            this.tbtnSetting.IsChecked = false;
            this.Height = PaymentConfig.IsTorlavexService ? 620 : 670;
        }

        private void tbtnComplaint_Unchecked(object sender, RoutedEventArgs e)
        {
            this.complaintControl.Visibility = Visibility.Collapsed;
            if (this.tbtnMediaLib.IsChecked == true
                || this.tbtnMore.IsChecked == true
                || this.tbtnSetting.IsChecked == true)
            {
                return;
            }

            this.Height = 290;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Keyboard.ClearFocus();
        }

        /// <summary>
        /// Show makes the hidden window visible again. ShowWindowAsync with 1 restores it if
        /// minimized, and SetForegroundWindow brings it in front of other windows.
        /// </summary>
        private void nIcon_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            this.Show();
            IntPtr handle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            User32.ShowWindowAsync(handle, 1);
            User32.SetForegroundWindow(handle);
        }

        private void ExitClick(object sender, RoutedEventArgs e)
        {
            this.ExitApp();
        }

        private void Login(object sender, MouseButtonEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-首页-个人中心", ViewSingletonProvider.GetInstance.GroupName);
            EasyPayHelper.ShowPersonalCenterWindow(false, this);
        }

        private void OpenVip(object sender, MouseButtonEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-首页-vip", ViewSingletonProvider.GetInstance.GroupName);
            EasyPayHelper.ShowVipWindow();
        }

        /// <summary>
        /// Marshals to the UI thread because the login event can arrive from any thread. A null
        /// NPUser means logged out and selects the default personal icon.
        /// </summary>
        public void SetLoginDisplay()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (PaymentConfig.NPUser == null)
                {
                    this.tbLoginState.Text = "未登录";
                    this.imgUser.Source = new BitmapImage(new Uri("Resources/Images/ic_personal.png", UriKind.Relative));
                }
                else
                {
                    this.tbLoginState.Text = "已登录";
                    this.imgUser.Source = new BitmapImage(new Uri("Resources/Images/loginuser.png", UriKind.Relative));
                }
            });
        }

        /// <summary>
        /// Non-VIPs see one of two upgrade badges, chosen by IsTorlavexService, and the complaint
        /// button is hidden. VIPs see the opened badge and the complaint button.
        /// </summary>
        public void SetDisplay()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (!EasyPayHelper.IsVip)
                {
                    if (PaymentConfig.IsTorlavexService)
                    {
                        this.bdVipAn.Visibility = Visibility.Visible;
                        this.bdVip.Visibility = Visibility.Collapsed;
                        this.bdOpened.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.bdVipAn.Visibility = Visibility.Collapsed;
                        this.bdVip.Visibility = Visibility.Visible;
                        this.bdOpened.Visibility = Visibility.Collapsed;
                    }

                    this.btnComplaint.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.bdVipAn.Visibility = Visibility.Collapsed;
                    this.bdVip.Visibility = Visibility.Collapsed;
                    this.bdOpened.Visibility = Visibility.Visible;
                    this.btnComplaint.Visibility = Visibility.Visible;
                }
            });
        }

        /// <summary>
        /// UWP builds show the feedback window modally; other builds open the survey link. A
        /// Feedback conversion is reported in both cases.
        /// </summary>
        private void btnfeedback_Click(object sender, RoutedEventArgs e)
        {
            if (EnvironmentHelper.IsUWPEnvironment)
            {
                FeedbackWindow fw = new FeedbackWindow();
                fw.ShowDialog();
            }
            else
            {
                new LinkService().Link("https://survey.example/s2/feedback/");
            }
            this.ReportSemBD(BDConvertType.Feedback);
        }

        /// <summary>
        /// Starts the bundled video editor with "screenrecorder" and the FFMPEG folder as
        /// arguments. The folder is quoted so a base path containing spaces stays one argument.
        /// Launch errors are shown to the user, and the click is reported either way because the
        /// report sits in finally.
        /// </summary>
        private void btnCut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VideoEditor", "VideoEditor.exe"), $"screenrecorder \"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FFMPEG")}\"");
            }
            catch (Exception ex)
            {
                MesgBox.ShowDialog(ex.Message, this);
            }
            finally
            {
                AnalysisServices.SendNewDataBuriedPoint("录屏-首页-视频剪辑", ViewSingletonProvider.GetInstance.GroupName);
            }
        }

        /// <summary>
        /// Hooks the volume sliders' preview events, which fire before the slider handles the
        /// click, so every press is reported.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.sdSpeaker.PreviewMouseLeftButtonDown += this.SdSpeaker_PreviewMouseLeftButtonDown;
            this.sdMic.PreviewMouseLeftButtonDown += this.SdMic_PreviewMouseLeftButtonDown;
        }

        private void SdSpeaker_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-首页-系统音量", ViewSingletonProvider.GetInstance.GroupName);
        }

        private void SdMic_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-首页-麦克风音量", ViewSingletonProvider.GetInstance.GroupName);
        }

        /// <summary>
        /// Explorer opens the save folder only when the path is non-empty and the directory exists;
        /// otherwise the click does nothing.
        /// </summary>
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.tbSavePath.Text) && Directory.Exists(this.tbSavePath.Text))
            {
                System.Diagnostics.Process.Start("explorer", this.tbSavePath.Text);
            }
        }

        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            this.tbSavePath.TextDecorations = TextDecorations.Underline;
            this.tbSavePath.Foreground = System.Windows.Media.Brushes.DeepSkyBlue;
        }

        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            this.tbSavePath.TextDecorations = null;
            // Restores the non-hover look, the gray 129,129,129 text without underline, after the
            // hover effect above.
            this.tbSavePath.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(129, 129, 129));
        }

        /// <summary>
        /// Also reached through EasyPayHelper.ContactUs, so the payment views can open the same
        /// modal help window.
        /// </summary>
        private void btnCustomerHelper_Click(object sender, RoutedEventArgs e)
        {
            new CustomerHelperWindow()
            {
                Owner = this,
            }.ShowDialog();
        }

        public void ActiveShowAction(ABActiveModel activeModel)
        {
            App.Locator.MainWindowViewModel.ShowActiveUI(activeModel);
        }

        /// <summary>
        /// Acts only on ScreenPlus and ScreenPlusB360; failures are discarded so startup continues.
        /// </summary>
        public void SemDataGet()
        {
            try
            {
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.ScreenPlus || PaymentConfig.ServicesPlatform == PayServicesPlatform.ScreenPlusB360)
                {
                    this.GetCloudConfig();
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Retries the SEM config download once a second until SemHelp.config_dic is filled. There
        /// are at most three attempts: counts 1, 2 and 3 try, and counts 4 breaks. Each attempt
        /// also resends the ExeDown SEM report.
        /// </summary>
        public void GetCloudConfig()
        {
            int counts = 0;

            var getCloudConfig = new Task(async () =>
            {
                while (true)
                {
                    counts++;
                    if (counts < 4 && SemHelp.config_dic == null)
                    {
                        SemHelp.CompletDownConfigFile();
                        NetPowAnalysisHelp.SendSEMAnalyData(BDConvertType.ExeDown, SettingConfigSingletonProvider.GetInstance.IsFirstActive);
                    }
                    else
                    {
                        break;
                    }

                    await Task.Delay(1000);
                }
            });
            getCloudConfig.Start();
        }

        /// <summary>
        /// Loads the A/B price configuration off the calling thread; any failure is discarded and
        /// the prices stay as they were.
        /// </summary>
        public void GetCloudPriceConfig()
        {
            var getCloudConfig = new Task(async () =>
            {
                try
                {
                    ABPrice priceConfig = new ABPrice();
                    priceConfig.ABPriceConfig();
                }
                catch (Exception ex) { }
            });
            getCloudConfig.Start();
        }

        /// <summary>
        /// Expired local orders are cleared first so the loop only sees orders less than a day old.
        /// The loop then wakes every three seconds. It queries the order history only when a user
        /// is logged in, the local order file loads and holds orders, and the membership expiry has
        /// changed since the last query.
        /// </summary>
        private void PollOrderInformation()
        {
            try
            {
                // 清除过期（一天）的本地订单
                this.ClearOvertimeOrder();

                LocalStorageOrderModel localStorageOrder = new LocalStorageOrderModel();
                // Holds the last seen membership expiry. It starts empty, so the first poll with
                // pending orders queries history unless timeExpire is itself empty.
                string vipDuration = string.Empty;

                Task.Run(async () =>
                {
                    while (true)
                    {
                        try
                        {
                            // 已登录且本地存在有效订单
                            if (PaymentConfig.NPUser != null
                                && JsonConfig.LoadConfig(ref localStorageOrder).success
                                && localStorageOrder.OrderInfo?.Count > 0)
                            {
                                // User info is refreshed first so that timeExpire reflects a
                                // payment completed on the server.
                                await EasyPayHelper.GetUserInfo();

                                // 会员状态是否有变化
                                if (PaymentConfig.NPUser != null && !PaymentConfig.NPUser.timeExpire.Equals(vipDuration))
                                {
                                    // 轮询获取订单
                                    (bool isSuccess, List<OrderModel> dtoList) gridPehr = await EasyPayHelper.GetHistoricalOrders();

                                    // Stored before the orders are processed, so the same expiry
                                    // does not trigger another query even if no order matched.
                                    vipDuration = PaymentConfig.NPUser.timeExpire;

                                    // 是否有未完成的订单
                                    bool isUploadOrders = false;

                                    if (gridPehr.isSuccess)
                                    {
                                        // Keeps only orders with a non-blank order number and
                                        // state "1". These are matched to local orders by
                                        // outTradeNo.
                                        var successOrder = gridPehr.dtoList?.Where(x => !string.IsNullOrWhiteSpace(x.orderNo) && x.state.Equals("1"))?.ToList();

                                        if (successOrder?.Count > 0)
                                        {
                                            foreach (var model in successOrder)
                                            {
                                                var orderInfo = localStorageOrder.OrderInfo.FirstOrDefault(x => x.OrderNo.Equals(model.outTradeNo));

                                                if (orderInfo != null)
                                                {
                                                    #region 处理返回支付成功的界面,上传统计数据
                                                    await EasyPayHelper.GetUserInfo();

                                                    // Closing the payment windows and reporting must run
                                                    // on the UI thread. CannotSendPurchase lets only one
                                                    // purchase report through while it stays set; it is
                                                    // not cleared here. The amount is sent in cents, so
                                                    // 19.5 becomes 1950.
                                                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                                    {
                                                        Messenger.Default.Send("1", "PollingCloseVIPWindow");
                                                        Messenger.Default.Send("1", "PollingCloseWindow");

                                                        if (!EasyPayHelper.CannotSendPurchase)
                                                        {
                                                            EasyPayHelper.CannotSendPurchase = true;

                                                            this.ReportPurchase(model.vipLength, (int)(model.orderAmount * 100), "CNY", model.datasource, model.outTradeNo, true, false);
                                                        }
                                                    }));
                                                    #endregion

                                                    // The matched order is removed from the local list
                                                    // so a later poll cannot report it again.
                                                    localStorageOrder.OrderInfo.Remove(orderInfo);

                                                    isUploadOrders = true;
                                                }
                                            }
                                        }

                                        // The file is rewritten only when an order was consumed. A
                                        // failed save or a failed history query is reported as a
                                        // failed order query.
                                        if (isUploadOrders)
                                        {
                                            localStorageOrder.UpLoadTime = DateTime.Now;

                                            var save = JsonConfig.SaveConfig(localStorageOrder);

                                            // 接口调用数据落库
                                            if (!save.success)
                                            {
                                                NetPowAnalysisHelp.SendDealTorlaVex("查询会员订单", "查询历史订单", string.Empty, "失败", string.Empty);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        NetPowAnalysisHelp.SendDealTorlaVex("查询会员订单", "查询历史订单", string.Empty, "失败", string.Empty);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        // 每隔3秒循环一次
                        await Task.Delay(3000);
                    }
                });
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 清除过期订单(一天)
        /// </summary>
        private void ClearOvertimeOrder()
        {
            // Removes local orders created more than a day ago. For example, with the clock at
            // 10:00, an order from 09:59 yesterday is removed and one from 10:01 yesterday is
            // kept. The file is saved only if something was removed, and a failed save is reported
            // with its error message.
            LocalStorageOrderModel localStorageOrder = new LocalStorageOrderModel();

            var load = JsonConfig.LoadConfig(ref localStorageOrder);

            if (load.success)
            {
                if (localStorageOrder.OrderInfo?.Count > 0)
                {
                    DateTime dateTime = DateTime.Now.AddDays(-1);

                    // 清除一天的过期订单
                    if (localStorageOrder.OrderInfo.RemoveAll(x => x.CreationTime < dateTime) > 0)
                    {
                        localStorageOrder.UpLoadTime = DateTime.Now;

                        var save = JsonConfig.SaveConfig(localStorageOrder);

                        // 接口调用数据落库
                        if (!save.success)
                        {
                            NetPowAnalysisHelp.SendDealTorlaVex("查询会员订单", "删除本地过期订单", save.errorMsg, string.Empty, string.Empty);
                        }
                    }
                }
            }
        }
    }
}
