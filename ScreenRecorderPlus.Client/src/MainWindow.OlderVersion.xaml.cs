/*
 * Code-behind for the main recorder window. The constructor sets the view model, registers the
 * window with ViewSingletonProvider and subscribes to four static EasyPayHelper events, which
 * update the login and VIP badges and forward analytics and purchase reports. Three toggle buttons
 * behave like tabs: each Checked handler shows its page, unchecks the other two and enlarges the
 * window. Each Unchecked handler hides its page and shrinks the window to 290 once no page is
 * open. Closing asks whether to exit or only hide the window. Exiting is refused while recording
 * is not in the Ready state.
 */
using System;
using System.Windows;
using HandyControl.Controls;
using ScreenRecorderPlus.Client.Classes;
using ScreenRecorderPlus.Client.ViewModels;
using ScreenRecorderPlus.Client.ViewModels.MediaLibrary;
using ScreenRecorderPlus.Client.Views;
using ScreenRecorderPlus.Client.Views.Shared;
using Window = System.Windows.Window;
using ScreenRecorderPlus.Client.Views.Tools;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.Core.Utils;
using ScreenRecorderPlus.Core.Adapters;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using ScreenRecorderPlus.Core.Services;
using ScreenRecorderPlus.Core.Models;
using ScreenRecorderPlus.Core.Dtos;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.EasyPay;
using NetPowAnalysis;
using GoogleAnalysis.Shared;

namespace ScreenRecorderPlus.Client
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // The view model must be set before the window is published through
            // ViewSingletonProvider, so anything reaching it through Main finds its bindings
            // ready.
            this.DataContext = new MainWindowViewModel();

            ViewSingletonProvider.GetInstance.Main = this;

            // These are static events, so EasyPayHelper keeps a reference to this window for as
            // long as the handlers stay attached.
            EasyPayHelper.LoginStatusChanged += this.LoginStatusChanged;
            EasyPayHelper.VipStatusChanged += this.VipStatusChanged;
            EasyPayHelper.SendNewDataBuriedPoint += this.SendNewDataBuriedPoint;
            EasyPayHelper.ReportPurchase += this.ReportPurchase;
        }

        /// <summary>
        /// 购买事件上报
        /// </summary>
        /// <param name="category"></param>
        /// <param name="amount"></param>
        /// <param name="unit"></param>
        /// <param name="channel"></param>
        /// <param name="orderNo"></param>
        /// <param name="suc"></param>
        private void ReportPurchase(int category, int amount, string unit, string channel, string orderNo, bool suc)
        {
            // The integer category is cast straight to PurchaseCategory. A value with no matching
            // member still passes through as an unnamed enum value.
            var v = (NetPowAnalysis.MsgModels.PurchaseEventParamModel.PurchaseCategory)category;
            if (orderNo == null)
            {
                // A missing order number is replaced by a fresh GUID in "N" format, which is 32
                // hex digits with no hyphens, so every report carries an order id.
                orderNo = Guid.NewGuid().ToString("N");
            }
            if (ViewSingletonProvider.GetInstance.SourcePayment == null)
            {
                // The default is written back to the shared singleton, so later reports reuse
                // "directpurchase" until other code sets SourcePayment.
                ViewSingletonProvider.GetInstance.SourcePayment = "directpurchase";
            }
            NetPowAnalysisManager.ReportPurchase(v, amount, unit, channel, orderNo, suc, ViewSingletonProvider.GetInstance.SourcePayment);
        }

        private void SendNewDataBuriedPoint(string obj)
        {
            AnalysisServices.SendNewDataBuriedPoint(obj);
        }

        /// <summary>
        /// Vip状态变更
        /// </summary>
        private void VipStatusChanged()
        {
            // The badges are refreshed first. The analytics VIP state is then re-initialised from
            // the current EasyPayHelper.IsVip value.
            SetDisplay();
            //vip状态初始化
            NetPowAnalysisManager.InitializeVipStatus(EasyPayHelper.IsVip);
        }

        /// <summary>
        /// 登录状态变更
        /// </summary>
        private void LoginStatusChanged()
        {
            SetLoginDisplay();
        }

        private void DragMove(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Window.DragMove throws InvalidOperationException when the left mouse button is
                // not pressed. The empty catch stops that exception from reaching the caller.
                this.DragMove();
            }
            catch (Exception ex)
            {

            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // The mask covers the window while the modal exit prompt is open and is removed
            // whatever the answer.
            gdMask.Visibility = Visibility.Visible;
            var ask = new AskWhenExit() { Owner = this };
            ask.ShowDialog();
            gdMask.Visibility = Visibility.Collapsed;
            // Only an explicit true exits. False or null, for example when the prompt is
            // dismissed, just hides the window, and nIcon can bring it back.
            if (ask.DialogResult == true)
            {
                ExitApp();
            }
            else
            {
                this.Hide();
            }
        }

        private void ExitApp()
        {
            // Any status other than Ready blocks the exit. The window is shown again because exit
            // can be triggered while it is hidden, and the message box needs a visible owner.
            if (ScreenRecorderPlus.Core.Configs.RecordingConfig.GetRecordStatus != Core.Classes.RecordStatus.Ready)
            {
                this.Show();
                if (this.Visibility != Visibility.Visible)
                {
                    this.Visibility = Visibility.Visible;
                }
                MesgBox.ShowDialog("请先结束录制后再退出程序。", this);
                return;
            }
            // The floating window is closed and nIcon disposed before this window closes. Shutdown
            // is then called explicitly, so the app ends even if other windows are still open.
            ViewSingletonProvider.GetInstance.Floating?.Close();
            nIcon.Dispose();
            this.Close();
            Application.Current.Shutdown();
        }

        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void SelectRecordMode(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-首页-选择录制模式");
            this.popupRecordMode.IsOpen = true;
        }
        private void SelectRecordAudioMode(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-首页-选择音频");
            this.popupRecordAudioMode.IsOpen = true;
        }

        private void SelectRecordFormat(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-首页-选择格式");
            this.popupRecordFormat.IsOpen = true;
        }

        private void tbtnMediaLib_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-首页-媒体库");
            AnalysisServices.SendNewDataBuriedPoint("录屏-媒体库页面");

            // After the height change below, the video file list is reloaded each time this button
            // is checked, not only on first open.
            mediaLibPage.Visibility = Visibility.Visible;
            // Checking one page unchecks the other two. Their Unchecked handlers see this button
            // already checked and leave the height alone. The height set next then applies: 620 or
            // 670 depending on IsTorlavexService, back to 290 only when all three are unchecked.
            tbtnSetting.IsChecked = false;
            tbtnMore.IsChecked = false;
            this.Height = PaymentConfig.IsTorlavexService ? 620 : 670;
            (mediaLibPage.DataContext as MediaLibraryPageViewModel).GetVideoFiles();
        }

        private void tbtnMediaLib_Unchecked(object sender, RoutedEventArgs e)
        {
            mediaLibPage.Visibility = Visibility.Collapsed;
            if (tbtnSetting.IsChecked != true && tbtnMore.IsChecked != true)
            {
                // This runs when the page's own button is unchecked with no other page open, so
                // the window collapses back to its compact height.
                this.Height = 290;
            }
        }

        private void tbtnSetting_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-首页-设置");
            AnalysisServices.SendNewDataBuriedPoint("录屏-设置页面");

            settingPage.Visibility = Visibility.Visible;
            tbtnMediaLib.IsChecked = false;
            tbtnMore.IsChecked = false;
            // The language selector is hidden under the IsTorlavexService configuration.
            if (PaymentConfig.IsTorlavexService)
            {
                // Once collapsed here, the selector is never made visible again by this class.
                settingPage.comboBoxLanguage.Visibility = Visibility.Collapsed;
            }
            // The height uses the same 620/670 rule as the media library page, so switching
            // between pages keeps the window size steady.
            this.Height = PaymentConfig.IsTorlavexService ? 620 : 670;
        }

        private void tbtnSetting_Unchecked(object sender, RoutedEventArgs e)
        {
            settingPage.Visibility = Visibility.Collapsed;
            if (tbtnMediaLib.IsChecked != true && tbtnMore.IsChecked != true)
            {
                // Same rule as the other Unchecked handlers: shrink only when neither remaining
                // page is checked.
                this.Height = 290;
            }
        }

        private void tbtnMore_Checked(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-首页-更多");
            AnalysisServices.SendNewDataBuriedPoint("录屏-更多页面");

            companyInfo.Visibility = Visibility.Visible;
            tbtnMediaLib.IsChecked = false;
            tbtnSetting.IsChecked = false;
            // Like the other two pages, opening the "more" page unchecks its siblings before the
            // enlarged height is applied.
            this.Height = PaymentConfig.IsTorlavexService ? 620 : 670;
        }

        private void tbtnMore_Unchecked(object sender, RoutedEventArgs e)
        {
            companyInfo.Visibility = Visibility.Collapsed;
            if (tbtnMediaLib.IsChecked != true && tbtnSetting.IsChecked != true)
            {
                // When switching pages, the newly checked button is already true here, so this
                // branch is skipped and the height is kept.
                this.Height = 290;
            }
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicking anywhere on the window background removes keyboard focus from any focused
            // input control.
            System.Windows.Input.Keyboard.ClearFocus();
        }

        private void nIcon_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            this.Show();
            var window = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle;
            // The handle comes from Application.Current.MainWindow rather than this. Win32 command
            // 1, SW_SHOWNORMAL, restores a minimised window before it is brought to the
            // foreground.
            User32.ShowWindowAsync(window, 1);
            User32.SetForegroundWindow(window);
        }

        private void ExitClick(object sender, RoutedEventArgs e)
        {
            // Exit from the tray menu follows the same recording check as the close dialog.
            ExitApp();
        }

        private void Login(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-首页-个人中心");
            EasyPayHelper.ShowPersonalCenterWindow(false, this);
        }

        private void OpenVip(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint("录屏-首页-vip");
            EasyPayHelper.ShowVipWindow();
        }

        public void SetLoginDisplay()
        {
            // Dispatcher.Invoke runs the update synchronously on the UI thread, so the method
            // works from whatever thread raises LoginStatusChanged.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // A null NPUser is the only test for the logged-out state. The icon paths are
                // relative URIs resolved against the application.
                if (PaymentConfig.NPUser == null)
                {
                    tbLoginState.Text = "未登录";
                    imgUser.Source = new BitmapImage(new Uri("Resources/Images/ic_personal.png", UriKind.Relative));

                }
                else
                {
                    tbLoginState.Text = "已登录";
                    imgUser.Source = new BitmapImage(new Uri("Resources/Images/loginuser.png", UriKind.Relative));
                }
            });
        }

        public void SetDisplay()
        {
            // Exactly one of the three VIP badges ends up visible. bdOpened shows for VIP users,
            // otherwise bdVipAn or bdVip depending on IsTorlavexService.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Like SetLoginDisplay, this is marshalled through the dispatcher, so
                // VipStatusChanged can call it from any thread.
                if (!EasyPayHelper.IsVip)
                {
                    if (PaymentConfig.IsTorlavexService)
                    {
                        bdVipAn.Visibility = Visibility.Visible;
                        bdVip.Visibility = Visibility.Collapsed;
                        bdOpened.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        bdVipAn.Visibility = Visibility.Collapsed;
                        bdVip.Visibility = Visibility.Visible;
                        bdOpened.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    bdVipAn.Visibility = Visibility.Collapsed;
                    bdVip.Visibility = Visibility.Collapsed;
                    bdOpened.Visibility = Visibility.Visible;
                }
            });
        }
    }
}
