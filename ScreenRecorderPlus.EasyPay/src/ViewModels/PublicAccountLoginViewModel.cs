/*
 * Runs a QR-code login dialog for a public account. When the window loads, it reads the cached
 * user in PaymentConfig.NPUser and either shows that user's details in a small window or switches
 * to the larger login layout and calls Refresh. Refresh works on a background task: it fetches a
 * ticket through TradeHelper, builds the QR image on the UI thread, then polls every two seconds.
 * Polling stops when the login call returns a user, when the token is cancelled or when IsCaneFor
 * turns false. After two and a half minutes it changes the ticket scene and restarts itself;
 * logout, close and successful login all clear IsCaneFor so the loop ends.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.Tool;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using HandyControl.Tools.Extension;

namespace ScreenRecorderPlus.EasyPay.ViewModels
{
    public class PublicAccountLoginViewModel : ViewModelBase, IDialogResultable<bool>
    {
        public bool Result { get; set; }
        public Action CloseAction { get; set; }
        /// <summary>
        /// A new source is created on each GetUseAccountMessage call. Refresh passes its token to
        /// Task.Run and checks it in the polling loop, and StopLoop cancels it.
        /// </summary>
        CancellationTokenSource cts = null;
        private PayServicesPlatform currentPlatfrom;

        public PayServicesPlatform CurrentPlatfrom
        {
            get
            {
                return currentPlatfrom;
            }
            set
            {
                currentPlatfrom = value;
            }
        }


        /// <summary>
        /// Gate for Refresh and its polling loop. It starts true and is cleared by logout, close,
        /// successful login or finding a signed-in user.
        /// </summary>
        public bool IsCaneFor { get; set; } = true;


        private LoginStatus loginStatus;

        /// <summary>
        /// 用来展示用户信息
        /// </summary>
        public bool IsShowUserInfo
        {
            // Has no backing field, so the UserLoginStatus setter raises this property's change
            // notification for it.
            get { return UserLoginStatus == LoginStatus.Suc; }
        }

        /// <summary>
        /// 是否登录成功
        /// </summary>
        public LoginStatus UserLoginStatus
        {
            get { return loginStatus; }
            set
            {
                loginStatus = value;
                // There is no equality check here, so every assignment notifies both properties,
                // even when the value is unchanged.
                RaisePropertyChanged("UserLoginStatus");
                RaisePropertyChanged("IsShowUserInfo");
            }
        }


        private bool isVIP;

        /// <summary>
        /// 是否是会员
        /// </summary>
        public bool IsVIP
        {
            get { return isVIP; }
            set
            {
                // The broadcast flag also sends MvvmLight's PropertyChangedMessage through the
                // messenger, not just PropertyChanged.
                this.Set<bool>("IsVIP", ref isVIP, value, true);
                // The button label is computed from IsVIP: false gives "升级" and true gives "续费".
                // It has to be re-announced whenever IsVIP changes.
                RaisePropertyChanged(nameof(BuyVipButtonContent));
            }
        }

        public string BuyVipButtonContent
        {
            get
            {
                if (!IsVIP)
                {
                    return "升级";
                }

                return "续费";
            }
        }


        private LoginType currentLoginType;

        /// <summary>
        /// 当前登录
        /// </summary>
        public LoginType CurrentLoginType
        {
            get { return currentLoginType; }
            set { this.Set<LoginType>("CurrentLoginType", ref currentLoginType, value, false); }
        }

        private bool isWechatLogin;
        /// <summary>
        /// 微信登录 
        /// </summary>
        public bool IsWechatLogin
        {
            get { return isWechatLogin; }
            set { this.Set<bool>("IsWechatLogin", ref isWechatLogin, value, false); }
        }


        private TorlaVexUser userInfo;
        /// <summary>
        /// 用户信息
        /// </summary>
        public TorlaVexUser UserInfo
        {
            get { return userInfo; }
            set { this.Set<TorlaVexUser>("UserInfo", ref userInfo, value, true); }
        }

        private bool visible = true;
        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                RaisePropertyChanged(nameof(Visible));
            }
        }

        private bool isEfficient;

        /// <summary>
        /// 二维码是否有效
        /// </summary>
        public bool IsEfficient
        {
            get { return isEfficient; }
            set { this.Set<bool>("IsEfficient", ref isEfficient, value, true); }
        }

        private BitmapImage qRCode;
        /// <summary>
        /// 二维码
        /// </summary>
        public BitmapImage QRCode
        {
            get { return qRCode; }
            set { this.Set<BitmapImage>("QRCode", ref qRCode, value, true); }
        }

        private string loginUrl;

        public string LoginUrl
        {
            get { return loginUrl; }
            set { this.Set<string>("LoginUrl", ref loginUrl, value, false); }
        }

        private bool loading;

        /// <summary>
        /// 加载状态
        /// </summary>
        public bool Loading
        {
            get { return loading; }
            set { this.Set<bool>("Loading", ref loading, value, false); }
        }


        private bool canRefresh;

        /// <summary>
        /// 二维码失效 点击刷新
        /// </summary>
        public bool CanRefresh
        {
            get { return canRefresh; }
            set { this.Set<bool>("CanRefresh", ref canRefresh, value, false); }
        }

        /// <summary>
        /// Must be set before LoadCommand, ColseCommand or a logout from a signed-in state runs,
        /// because those paths resize or close it with no null check.
        /// </summary>
        public System.Windows.Window ThisWindow { get; set; }

        /// <summary>
        /// 窗体加载命令
        /// </summary>
        public RelayCommand LoadCommand { get; set; }

        /// <summary>
        /// 关闭窗口命令
        /// </summary>
        public RelayCommand ColseCommand { get; set; }

        /// <summary>
        /// 登录问题
        /// </summary>
        public RelayCommand LoginProblem { get; set; }

        /// <summary>
        /// 登出
        /// </summary>
        public RelayCommand LogoutCommand { get; set; }

        /// <summary>
        /// 注销
        /// </summary>
        public RelayCommand AccountCancellationCommand { get; set; }

        public RelayCommand BuyVipCommand { get; set; }

        public PublicAccountLoginViewModel()
        {
            this.LoadCommand = new RelayCommand(OnLoaded);
            this.ColseCommand = new RelayCommand(OnClose);
            this.LoginProblem = new RelayCommand(OpenServer);
            this.LogoutCommand = new RelayCommand(Logout);
            this.AccountCancellationCommand = new RelayCommand(AccountCancellation);
            // The platform is read once here, so later changes to PaymentConfig.ServicesPlatform
            // do not reach this instance.
            this.CurrentPlatfrom = PaymentConfig.ServicesPlatform;
            this.BuyVipCommand = new RelayCommand(OnBuyVipComand);
        }

        private void OnBuyVipComand()
        {
            // Buying only closes the dialog through the caller-supplied action; Result is left as
            // it was.
            this.CloseAction?.Invoke();
        }

        #region 登出
        public void Logout()
        {
            this.UserInfo = null;
            // The cached user file in the temp folder is deleted only when it exists, and
            // PaymentConfig.NPUser and EasyPayHelper.IsVip are reset.
            string userInfoPath = Path.Combine(Path.GetTempPath(), PaymentConfig.QHLy_CacheFileName);

            if (File.Exists(userInfoPath))
            {
                File.Delete(userInfoPath);
            }

            PaymentConfig.NPUser = null;
            EasyPayHelper.IsVip = false;
            this.IsCaneFor = false;
            this.StopLoop();

            // UserLoginStatus is not changed by logout. A window showing a signed-in user closes,
            // while the QR layout stays open with polling stopped.
            if (this.UserLoginStatus == LoginStatus.Suc)
            {
                this.ThisWindow.Close();
            }
        }
        #endregion

        #region 注销账号
        private void AccountCancellation()
        {
            // The typed confirmation and the server call are the account cancellation window's;
            // a cancelled account is logged out.
            var window = new Views.TorlaVex.AccountCancellationWindow { Owner = ThisWindow };
            // Logout runs only when the cancellation window reports true.
            if (window.ShowDialog() == true)
            {
                Logout();
            }
        }
        #endregion

        /// <summary>
        /// 加载窗口
        /// </summary>
        private void OnLoaded()
        {
            GetUseAccountMessage();
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        public void GetUseAccountMessage()
        {
            // Dispatcher.Invoke is used because this touches window size and bound properties, and
            // callers may be off the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.UserLoginStatus = PaymentConfig.NPUser == null ? LoginStatus.Fail : LoginStatus.Suc;
                // True only when a user exists and that user's isVip flag is set.
                this.IsVIP = PaymentConfig.NPUser != null && PaymentConfig.NPUser.isVip ? true : false;
                // A fresh source is made before Refresh, which reads cts.Token immediately.
                // Earlier sources are not cancelled here.
                cts = new CancellationTokenSource();
                //如果登录成功
                if (UserLoginStatus == LoginStatus.Suc)
                {
                    // 280 by 320 is the signed-in card size; the QR layout below uses 400 by 430.
                    this.ThisWindow.Width = 280;
                    this.ThisWindow.Height = 320;
                    this.UserInfo = PaymentConfig.NPUser;
                    this.CurrentLoginType = LoginType.Wechat;
                    this.IsWechatLogin = true;
                    this.IsCaneFor = false;
                }
                else
                {
                    this.ThisWindow.Width = 400;
                    this.ThisWindow.Height = 430;
                    IsCaneFor = true;
                    this.Refresh();
                }
            });
        }

        private void OnClose()
        {
            this.Result = false;
            this.IsCaneFor = false;
            StopLoop();
            this.ThisWindow.Close();
        }

        private void OpenServer()
        {
            EasyPayHelper.ContactUs?.Invoke();
        }

        string ticketInfo;
        /// <summary>
        /// 刷新
        /// </summary>
        public void Refresh()
        {
            // If the token is already cancelled when Task.Run is called, the delegate never
            // starts.
            Task.Run(async () =>
            {
                if (!IsCaneFor)
                {
                    return;
                }

                // The request data is kept in a field because each later login poll sends the same
                // ticketInfo.
                ticketInfo = TradeHelper.CreateRequestOATicketData();
                string ticket = await TradeHelper.GetOATicketAsync(ticketInfo);
                // When the ticket comes back blank, the task ends without showing a code.
                if (!string.IsNullOrWhiteSpace(ticket))
                {
                    this.LoginUrl = $"https://mp.weixin.qq.com/cgi-bin/showqrcode?ticket={ticket}";
                    this.Loading = false;

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // IsEfficient stops the image from being created again for the same ticket;
                        // it is cleared when the ticket expires, so a new ticket gets its own image.
                        if (!this.IsEfficient)
                        {
                            // The image is built from LoginUrl on the UI thread, since BitmapImage
                            // is a dispatcher-bound object.
                            this.QRCode = new BitmapImage(new Uri(LoginUrl));
                            this.IsEfficient = true;
                            this.Visible = true;
                        }

                        // Visible ends false whenever a QR image exists, including straight after
                        // one is created just above.
                        if (this.QRCode != null)
                        {
                            this.Visible = false;
                        }
                    });

                    // The start time for the ticket's lifetime check.
                    DateTime dateTime = DateTime.Now;
                    while (!cts.Token.IsCancellationRequested && IsCaneFor)
                    {
                        // The delay ignores the token, so a cancel is only noticed after the
                        // current wait and poll finish.
                        await Task.Delay(2000);

                        //2分30秒后重新获取ticketCode
                        if (DateTime.Now - dateTime > TimeSpan.FromMinutes(2.5))
                        {
                            // With 2-second waits, elapsed time first passes 150 seconds on about
                            // the 76th pass (roughly 152 s). The scene string is then changed and
                            // the QR flag cleared so the next ticket gets a new image.
                            TradeHelper.ChangeTicketSceneStr();
                            this.IsEfficient = false;
                            // Refresh starts a new task with the same token, and break ends this
                            // loop, so only one loop polls at a time.
                            this.Refresh();
                            break;
                        }

                        // A non-null result from the login call means the scan completed.
                        // ActionResult is set true before closing.
                        if (await EasyPayHelper.LoginByWechatOAAsync(ticketInfo) != null)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // Clearing IsCaneFor stops any later Refresh and ends the loop
                                // condition.
                                IsCaneFor = false;
                                this.Result = true;
                                this.ThisWindow.Close();
                            });
                            this.Visible = false;
                            break;
                        }


                    }
                }

            }, cts.Token);
        }

        /// <summary>
        /// 暂停定时器
        /// </summary>
        public void StopLoop()
        {
            // The null check covers calls made before GetUseAccountMessage has created a source.
            cts?.Cancel();
        }
    }
}
