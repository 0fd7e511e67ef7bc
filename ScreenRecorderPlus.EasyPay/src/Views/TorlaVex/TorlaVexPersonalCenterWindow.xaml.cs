/*
 * Runs the personal-centre window for the recorder: it shows either a login panel or the signed-in
 * user's name and VIP status, and it drives WeChat and Alipay sign-in. For WeChat, a QR-code
 * dialog yields an authorization code. For Alipay, an embedded browser dialog captures the
 * callback URL into redirectUlr, and GetRealUserID later parses a user id out of it. Either way,
 * the third-party id goes to PaymentConfig.NPUser.realUserId and is then exchanged at the login
 * service for the app's user id, token and VIP data. CheckVipState then refreshes the panel and
 * writes the id and token to a temp file, which LogOut deletes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using RestSharp;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Navigation;
using System.Reflection;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System.IO;
using System.Runtime.InteropServices;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.ViewModels.TorlaVex;
using ScreenRecorderPlus.EasyPay.LySDK;
using ScreenRecorderPlus.EasyPay.Views.ViewModels.TorlaVex;

namespace ScreenRecorderPlus.EasyPay.Views.TorlaVex
{
    /// <summary>
    /// TorlaVexPersonalCenterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TorlaVexPersonalCenterWindow : Window
    {
        /// <summary>
        /// Defaults to the standard logo pack URI; Window_Loaded replaces it with the master logo
        /// when PaymentConfig.IsRecorderMaster is set.
        /// </summary>
        public static readonly DependencyProperty IconImageProperty =
            DependencyProperty.Register("IconImage", typeof(string), typeof(TorlaVexPersonalCenterWindow), new PropertyMetadata("pack://application:,,,/ScreenRecorderPlus.EasyPay;component/Resource/Images/LOGO.png"));

        /// <summary>
        /// WinINet option call used with a zero handle and INTERNET_OPTION_END_BROWSER_SESSION to
        /// end the process-wide browser session, which drops session cookies kept for the
        /// WebBrowser control.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool InternetSetOption(
          IntPtr hInternet,
          int dwOption,
          IntPtr lpBuffer,
          int dwBufferLength);

        protected string userKey { get; set; }
        protected string unionId { get; set; }

        protected RestClient restClient = new RestClient
        {
            Timeout = 30000
        };

        /// <summary>
        /// Set only by OpenLoginWeb's navigation handlers when a navigation matches the login
        /// callback; GetRealUserID reads it afterwards and does nothing while it is still null.
        /// </summary>
        private Uri redirectUlr;

        /// <summary>
        /// When true, a successful login closes this window with DialogResult true, so the window
        /// must have been opened with ShowDialog for that path.
        /// </summary>
        private bool BuyWithoutLogin { get; set; }


        public string IconImage
        {
            get { return (string)GetValue(IconImageProperty); }
            set { SetValue(IconImageProperty, value); }
        }
        public TorlaVexPersonalCenterWindow(bool buyWithoutLogin)
        {
            this.BuyWithoutLogin = buyWithoutLogin;
            InitializeComponent();
        }

        /// <summary>
        /// Chooses between the login grid and the user panel from the cached PaymentConfig.NPUser,
        /// mirroring CheckVipState without writing the temp file.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (PaymentConfig.IsRecorderMaster)
            {
                this.IconImage = "pack://application:,,,/ScreenRecorderPlus.EasyPay;component/Resource/Images/logoMaster.png";
            }
            EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-个人中心页面");
            // A user counts as signed in only when both the app-side id and the third-party id are
            // non-blank; in the else branch NPUser is therefore non-null.
            if (string.IsNullOrWhiteSpace(PaymentConfig.NPUser?.fakeUserId) || string.IsNullOrWhiteSpace(PaymentConfig.NPUser?.realUserId))
            {
                gdLogin.Visibility = Visibility.Visible;
                spUserInfo.Visibility = Visibility.Collapsed;
            }
            else
            {
                gdLogin.Visibility = Visibility.Collapsed;
                spUserInfo.Visibility = Visibility.Visible;
                tbUserName.Text = PaymentConfig.NPUser?.fakeUserId;
                if (PaymentConfig.NPUser.isVip)
                {
                    EasyPayHelper.IsVip = true;
                    // timeExpire is parsed with Convert.ToDateTime and shown as year.month.day
                    // with two-digit month and day, followed by the expiry suffix.
                    tbVipState.Text = Convert.ToDateTime(PaymentConfig.NPUser.timeExpire).ToString("yyyy.MM.dd") + " 到期";
                    bdBuy.Visibility = Visibility.Collapsed;
                    imgCommon.Visibility = Visibility.Collapsed;
                    imgVip.Visibility = Visibility.Visible;
                }
                else
                {
                    tbVipState.Text = "普通用户";
                    bdBuy.Visibility = Visibility.Visible;
                    imgCommon.Visibility = Visibility.Visible;
                    imgVip.Visibility = Visibility.Collapsed;
                }
            }
            // The cancelTb element is hidden on the LenovoIntermodal services platform.
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal)
            {
                this.cancelTb.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Shows the message in bdToolip with a 1 s fade-in, then a background task waits 3 s from
        /// the call and marshals a 1 s fade-out onto the UI thread, collapsing the border when that
        /// animation completes; the message is fully visible for about 2 s.
        /// </summary>
        private void ShowToolip(string toolip)
        {
            this.tbToolipInfo.Text = toolip;
            this.bdToolip.Visibility = Visibility.Visible;
            var kdAni = new DoubleAnimation();
            kdAni.Duration = new Duration(TimeSpan.FromMilliseconds(1000));
            kdAni.From = 0;
            kdAni.To = 1;
            bdToolip.BeginAnimation(Border.OpacityProperty, kdAni);

            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(TimeSpan.FromSeconds(3));
                // The animation must be built and started on the dispatcher thread because
                // bdToolip belongs to the UI thread.
                this.Dispatcher.Invoke(() =>
                {
                    kdAni = new DoubleAnimation();
                    kdAni.Duration = new Duration(TimeSpan.FromMilliseconds(1000));
                    kdAni.Completed += delegate
                    {
                        this.bdToolip.Visibility = Visibility.Collapsed;
                    };
                    kdAni.From = 1;
                    kdAni.To = 0;
                    bdToolip.BeginAnimation(Border.OpacityProperty, kdAni);
                });
            });

        }

        /// <summary>
        /// Opens the QR-code login dialog modally and, after it closes, resolves the WeChat openid,
        /// fetches the app profile and reports success; any exception ends in the login-failed
        /// message box.
        /// </summary>
        private void WechatLogin(object sender, MouseButtonEventArgs e)
        {
            try
            {
                EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-个人中心页面-微信");
                {

                    NewUserLoginCodeWindow loginWindow = new NewUserLoginCodeWindow();
                    loginWindow.Owner = this;
                    loginWindow.ShowDialog();
                    NewUserLoginCodeViewModel loginCodeViewModel = (NewUserLoginCodeViewModel)loginWindow.DataContext;
                    // The view model's WxCode is used only when the dialog reports IsClose with a
                    // QR result; otherwise the method falls back to whatever callback URL a
                    // previous OpenLoginWeb stored in redirectUlr.
                    if (loginCodeViewModel.IsClose && loginCodeViewModel.QRCodeStateResult != null)
                    {
                        NewGetRealUserID(loginCodeViewModel.QRCodeStateResult.WxCode);
                    }
                    else
                    {
                        GetRealUserID(LoginType.Wechat);
                    }
                    // Passes a null id when no openid was obtained, in which case GetWxUserInfo
                    // returns at once and NPUser stays as it was.
                    GetWxUserInfo(PaymentConfig.NPUser?.realUserId, PaymentConfig.PACKAGE_NAME);
                    if (PaymentConfig.NPUser != null)
                    {
                        ShowToolip("登录成功");
                        EasyPayHelper.SendBDSemDelegate(BDConvertType.Login, "");
                        EasyPayHelper.SendAddHeaderTorlaVex?.Invoke("");
                        if (BuyWithoutLogin)
                        {
                            this.DialogResult = true;
                        }
                    }
                }
            }
            catch
            {
                MesgBox.ShowDialog("登陆失败请重试", this);
            }
        }


        /// <summary>
        /// Turns the stored callback URL into PaymentConfig.NPUser by replacing it with a fresh
        /// TorlaVexUser. For WeChat it trades the code query value for an openid; for Alipay it
        /// takes the userId value directly.
        /// </summary>
        public void GetRealUserID(LoginType loginType)
        {
            if (redirectUlr != null)
            {
                if (loginType == LoginType.Wechat)
                {
                    if (redirectUlr.OriginalString.Contains(@"https://www.vendor-apps.example/"))
                    {
                        // Query starts with '?', so removing it and splitting on '&' and '='
                        // yields the pairs; a value containing '=' splits into more than two parts
                        // and is skipped.
                        string[] urlParams = redirectUlr.Query.Replace("?", "").Split('&');
                        foreach (var s in urlParams)
                        {
                            string[] key_value = s.Split('=');
                            if (key_value.Count() == 2 && key_value[0] == "code")
                            {
                                string value = key_value[1];
                                Dictionary<string, string> pararms = new Dictionary<string, string>();
                                pararms.Add("appid", PaymentConfig.WECHATAPPID);
                                pararms.Add("secret", PaymentConfig.WECHATSECRET);
                                pararms.Add("code", value);
                                pararms.Add("grant_type", "authorization_code");
                                var wxLoginResp = JsonConvert.DeserializeObject<WXLoginResponse>(Utils.Get(PaymentConfig.WECHATLOGINURL, pararms));
                                // An error answer (e.g. an expired code) has no openid: no user then.
                                if (!string.IsNullOrEmpty(wxLoginResp.openid))
                                {
                                    PaymentConfig.NPUser = new TorlaVexUser();
                                    PaymentConfig.NPUser.realUserId = wxLoginResp.openid;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (IsAlipayCallbackHost(redirectUlr))
                    {
                        // Query keeps its leading '?', so Split('?')[1] is the rest:
                        // "?userId=123&x=1" gives "userId=123&x=1", then the pairs userId=123 and
                        // x=1, and 123 becomes realUserId.
                        string[] urlParams = redirectUlr.Query.Split('?')[1].Split('&');
                        foreach (var s in urlParams)
                        {
                            string[] key_value = s.Split('=');
                            if (key_value.Count() == 2 && key_value[0] == "userId")
                            {
                                string value = key_value[1];
                                //清除cookie
                                Utils.InternetSetOption(IntPtr.Zero, Utils.INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
                                if (!string.IsNullOrEmpty(value))
                                {
                                    PaymentConfig.NPUser = new TorlaVexUser();
                                    PaymentConfig.NPUser.realUserId = value;
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        this.DialogResult = true;
                                    });
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        MesgBox.ShowDialog("登陆失败请重试", this);
                                        this.DialogResult = false;
                                    });
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Exchanges a QR-dialog authorization code for an openid with the app id, secret and
        /// grant_type authorization_code; an empty code or an answer without openid leaves NPUser
        /// unchanged, otherwise it is replaced by a new user holding only realUserId.
        /// </summary>
        public void NewGetRealUserID(string WxCode)
        {
            if (!string.IsNullOrEmpty(WxCode))
            {
                Dictionary<string, string> pararms = new Dictionary<string, string>();
                pararms.Add("appid", PaymentConfig.WECHATAPPID);
                pararms.Add("secret", PaymentConfig.WECHATSECRET);
                pararms.Add("code", WxCode);
                pararms.Add("grant_type", "authorization_code");
                var wxLoginResp = JsonConvert.DeserializeObject<WXLoginResponse>(Utils.Get(PaymentConfig.WECHATLOGINURL, pararms));
                // An error answer (e.g. an expired code) has no openid: no user then.
                if (!string.IsNullOrEmpty(wxLoginResp.openid))
                {
                    PaymentConfig.NPUser = new TorlaVexUser();
                    PaymentConfig.NPUser.realUserId = wxLoginResp.openid;
                }
            }
        }

        /// <summary>
        /// Builds the provider's authorize URL with the app id and a percent-encoded redirect
        /// address, then blocks in OpenLoginWeb until the login dialog closes.
        /// </summary>
        private void ClickLoginAction(LoginType loginType)
        {
            string url;
            if (loginType == LoginType.Wechat)
            {
                url = string.Format("https://open.weixin.qq.com/connect/qrconnect?appid={0}&redirect_uri={1}&response_type=code&scope=snsapi_login&state=STATE#wechat_redirect", PaymentConfig.WECHATAPPID, UrlEncode(PaymentConfig.WECHATREDIRECTURL));
            }
            else
            {
                url = string.Format("https://openauth.alipay.com/oauth2/publicAppAuthorize.htm?app_id={0}&scope=auth_base&redirect_uri={1}", PaymentConfig.ALIAPPID, UrlEncode("https://pay.vendor-apps.example/appPay/api/authorize/callback/alipay"));
            }
            OpenLoginWeb(url, loginType);
        }

        /// <summary>
        /// Hosts the login page in a fixed 480×560 modal owned by the main window, preferring
        /// WebView2 when its runtime is installed and the WebBrowser control otherwise. Each
        /// matching navigation records the URL in redirectUlr; the returned dialog result is not
        /// used by callers here.
        /// </summary>
        private bool? OpenLoginWeb(string url, LoginType loginType)
        {
            Window loginWindow = new Window
            {
                Height = 560,
                Width = 480,
                ResizeMode = System.Windows.ResizeMode.NoResize,
                Owner = System.Windows.Application.Current.MainWindow,
                Title = "录屏君",
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
            };

            if (BrowserHelper.RuntimeIsInstalled())
            {
                var webView2 = new WebView2();
                webView2.Loaded += async (sender, e) =>
                {
                    try
                    {
                        // The WebView2 environment uses the temp directory as its user-data
                        // folder, and the control is initialised inside Loaded so it has a window
                        // to attach to before Source is set.
                        var environment = await CoreWebView2Environment.CreateAsync(null, Path.GetTempPath());
                        await webView2.EnsureCoreWebView2Async(environment);
                        webView2.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
                        webView2.Source = new Uri(url);
                    }
                    catch (Exception)
                    {
                        MesgBox.ShowDialog("登陆失败请重试", loginWindow);
                        loginWindow.DialogResult = false;
                    }
                };
                // Watches every navigation start, so redirects towards the callback are caught
                // before the page loads.
                webView2.NavigationStarting += delegate (object sender, CoreWebView2NavigationStartingEventArgs e)
                {
                    var navigationUri = new Uri(e.Uri);
                    if (NavigationURLIsMatch(navigationUri, loginType))
                    {
                        this.redirectUlr = navigationUri;
                        // Several navigations can match in one redirect chain; only the first
                        // clears cookies and sets DialogResult, which also closes the dialog, and
                        // later matches just overwrite redirectUlr.
                        if (!loginWindow.DialogResult.HasValue)
                        {
                            webView2.CoreWebView2.Profile.ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds.Cookies);
                            loginWindow.DialogResult = true;
                        }
                    }
                };
                loginWindow.Content = webView2;
            }
            else
            {
                // Fallback path: the same matching rule, with the WinINet session ended instead of
                // WebView2 cookie clearing.
                WebBrowser loginBrowser = new WebBrowser();
                loginBrowser.Navigating += new NavigatingCancelEventHandler(delegate (object sender, NavigatingCancelEventArgs e)
                {
                    if (this.NavigationURLIsMatch(e.Uri, loginType))
                    {
                        this.redirectUlr = e.Uri;
                        if (!loginWindow.DialogResult.HasValue)
                        {
                            InternetSetOption(IntPtr.Zero, Utils.INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
                            loginWindow.DialogResult = true;
                        }
                    }
                });

                loginBrowser.Navigated += new NavigatedEventHandler(delegate (object sender, NavigationEventArgs e)
                {
                    // Re-applied after every navigation because the underlying browser object
                    // exists only once navigation has started.
                    TorlaVexPersonalCenterWindow.SuppressScriptErrors(loginBrowser, true);
                });
                loginWindow.Content = loginBrowser;
                loginBrowser.Navigate(url);
            }
            return loginWindow.ShowDialog();
        }

        /// <summary>
        /// WeChat matches any URL containing the configured redirect address. Alipay matches only
        /// the callback host's root path, and a match also ends the WinINet session.
        /// </summary>
        private bool NavigationURLIsMatch(Uri url, LoginType loginType)
        {
            if (loginType == LoginType.Wechat)
            {
                return url.OriginalString.Contains(PaymentConfig.WECHATREDIRECTURL);
            }
            else
            {
                // The authorize callback passed as redirect_uri has a longer path, so it does not
                // match itself; only a later navigation to the host root "/" does.
                bool result = IsAlipayCallbackHost(url) && url.AbsolutePath == "/";
                if (result)
                {
                    InternetSetOption(IntPtr.Zero, Utils.INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
                }
                return result;
            }
        }

        /// <summary>
        /// Requires an absolute https URI whose host equals the callback host, ignoring case; a
        /// null URI gives false.
        /// </summary>
        private static bool IsAlipayCallbackHost(Uri url)
        {
            return url != null
                && url.IsAbsoluteUri
                && url.Scheme == Uri.UriSchemeHttps
                && string.Equals(url.Host, "pay.vendor-apps.example", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sets Silent on the control's private ActiveX browser object via reflection, so script
        /// error dialogs are not shown; it returns quietly when the field does not exist or the
        /// object is not created yet.
        /// </summary>
        public static void SuppressScriptErrors(WebBrowser browser, bool silent)
        {
            FieldInfo fi = typeof(WebBrowser).GetField("_axIWebBrowser2", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (fi == null)
                return;
            object browser2 = fi.GetValue(browser);
            if (browser2 == null)
                return;
            browser2.GetType().InvokeMember("Silent",
                System.Reflection.BindingFlags.SetProperty, null, browser2, new object[] { silent });
        }

        /// <summary>
        /// Percent-encodes every UTF-8 byte, including letters and digits, with lowercase hex: "a/"
        /// becomes "%61%2f" and a three-byte character becomes nine characters.
        /// </summary>
        private string UrlEncode(string str)
        {
            StringBuilder sb = new StringBuilder();
            byte[] byteArr = System.Text.Encoding.UTF8.GetBytes(str);

            for (int i = 0; i < byteArr.Length; i++)
            {
                sb.Append("%" + byteArr[i].ToString("x2"));
            }

            return (sb.ToString());
        }


        /// <summary>
        /// Posts a signed JSON request for the WeChat openid to the app login service and copies
        /// the returned user id, token, VIP flag, expiry and, when present, functions into NPUser,
        /// creating it if needed.
        /// </summary>
        public void GetWxUserInfo(string openId, string packageName)
        {
            if (string.IsNullOrEmpty(openId))
            {
                return;
            }
            GetThirdPartyLoginInfoParameters parameters = new GetThirdPartyLoginInfoParameters();
            parameters.openId = openId;
            parameters.loginPlatform = "WX";
            parameters.platformType = "windows";
            parameters.packageName = packageName;
            // A GUID string is 36 characters with four hyphens; removing them leaves exactly 32
            // hex characters, all of which are kept.
            parameters.noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
            parameters.timestamp = Utils.GetTimeStamp();
            // The signature covers only the nonce and timestamp with the configured key, so both
            // must be set before this line.
            parameters.sign = Utils.GetSign(parameters.noncestr, parameters.timestamp, PaymentConfig.KEY);
            parameters.head = new Head();
            parameters.head.flavorName = "windows";
            parameters.head.packagename = packageName;
            parameters.head.versioncode = PaymentConfig.Lantanex_AUTH_PackageVersionCode;
            {
                string jsonString = JsonConvert.SerializeObject(parameters);
                string content = Utils.SendHttpRequest(PaymentConfig.TORLAVEXLOGINURL, jsonString, "application/json");
                var clientLoginRes = JsonConvert.DeserializeObject<TorlaVexLoginInfo>(content);
                // A string payload means no profile came back; the method returns without touching
                // NPUser or the UI. Otherwise the payload's text form is parsed as
                // TorlaVexUserInfo.
                dynamic userInfoStr = clientLoginRes.data;
                if (userInfoStr is string)
                {
                    userInfoStr = null;
                    return;
                }
                userInfoStr = JsonConvert.DeserializeObject<TorlaVexLoginInfo.TorlaVexUserInfo>(userInfoStr.ToString());
                if (PaymentConfig.NPUser == null)
                {
                    PaymentConfig.NPUser = new TorlaVexUser();
                }
                PaymentConfig.NPUser.fakeUserId = userInfoStr.userId;
                PaymentConfig.NPUser.accessToken = userInfoStr.accessToken;
                // The service's isR field is what decides VIP status.
                PaymentConfig.NPUser.isVip = userInfoStr.isR;
                PaymentConfig.NPUser.timeExpire = userInfoStr.timeExpire;
                {
                    // A null functions list keeps the previously stored list instead of clearing
                    // it.
                    if (userInfoStr.functions != null)
                    {
                        PaymentConfig.NPUser.functions = userInfoStr.functions;
                    }
                }
                // Must run on the UI thread since it updates controls; the login handlers call
                // this whole chain synchronously from their event handlers.
                CheckVipState();
            }
        }

        /// <summary>
        /// The order matters: the browser dialog fills redirectUlr, GetRealUserID turns it into
        /// NPUser, then the profile request runs. Any exception is swallowed without a message.
        /// </summary>
        private void AliLogin(object sender, MouseButtonEventArgs e)
        {
            try
            {
                EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-个人中心页面-支付宝");
                ClickLoginAction(LoginType.Alipay);
                GetRealUserID(LoginType.Alipay);
                GetAliUserInfo(PaymentConfig.NPUser?.realUserId, PaymentConfig.PACKAGE_NAME);
                if (PaymentConfig.NPUser != null)
                {
                    ShowToolip("登录成功");
                    EasyPayHelper.SendBDSemDelegate(BDConvertType.Login, "");
                    EasyPayHelper.SendAddHeaderTorlaVex?.Invoke("");
                    if (BuyWithoutLogin)
                    {
                        this.DialogResult = true;
                    }
                }
            }
            catch {; }
        }

        /// <summary>
        /// Same signed request as the WeChat variant, with loginPlatform ALI and the id sent as
        /// aliUserId.
        /// </summary>
        public void GetAliUserInfo(string aliUserId, string packageName)
        {
            if (string.IsNullOrEmpty(aliUserId))
            {
                return;
            }
            GetThirdPartyLoginInfoParameters parameters = new GetThirdPartyLoginInfoParameters();
            parameters.aliUserId = aliUserId;
            parameters.loginPlatform = "ALI";
            parameters.platformType = "windows";
            parameters.packageName = packageName;
            parameters.noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
            parameters.timestamp = Utils.GetTimeStamp();
            parameters.sign = Utils.GetSign(parameters.noncestr, parameters.timestamp, PaymentConfig.KEY);
            parameters.head = new Head();
            parameters.head.flavorName = "windows";
            parameters.head.packagename = packageName;
            parameters.head.versioncode = PaymentConfig.Lantanex_AUTH_PackageVersionCode;
            {
                string jsonString = JsonConvert.SerializeObject(parameters);
                string content = Utils.SendHttpRequest(PaymentConfig.TORLAVEXLOGINURL, jsonString, "application/json");
                var clientLoginRes = JsonConvert.DeserializeObject<TorlaVexLoginInfo>(content);
                dynamic userInfoStr = clientLoginRes.data;
                if (userInfoStr is string)
                {
                    userInfoStr = null;
                    return;
                }
                else
                {
                    userInfoStr = JsonConvert.DeserializeObject<TorlaVexLoginInfo.TorlaVexUserInfo>(userInfoStr.ToString());
                }
                // NPUser is not created here; it is non-null whenever a non-empty id came from
                // NPUser.realUserId, as in AliLogin.
                PaymentConfig.NPUser.fakeUserId = userInfoStr.userId;
                PaymentConfig.NPUser.accessToken = userInfoStr.accessToken;
                PaymentConfig.NPUser.isVip = userInfoStr.isR;
                PaymentConfig.NPUser.timeExpire = userInfoStr.timeExpire;
                CheckVipState();
            }
        }

        /// <summary>
        /// Variant for loginPlatform LX that sends its id as openId; callers must have set
        /// PaymentConfig.NPUser first, since fields are written onto it without creating it.
        /// </summary>
        public void GetLeveModeUserInfo(string leveID, string packageName)
        {
            if (string.IsNullOrEmpty(leveID))
            {
                return;
            }
            GetThirdPartyLoginInfoParameters parameters = new GetThirdPartyLoginInfoParameters();
            parameters.openId = leveID;
            parameters.loginPlatform = "LX";
            parameters.platformType = "windows";
            parameters.packageName = packageName;
            parameters.noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
            parameters.timestamp = Utils.GetTimeStamp();
            parameters.sign = Utils.GetSign(parameters.noncestr, parameters.timestamp, PaymentConfig.KEY);
            parameters.head = new Head();
            parameters.head.flavorName = "windows";
            parameters.head.packagename = packageName;
            parameters.head.versioncode = PaymentConfig.Lantanex_AUTH_PackageVersionCode;
            {
                string jsonString = JsonConvert.SerializeObject(parameters);
                string content = Utils.SendHttpRequest(PaymentConfig.TORLAVEXLOGINURL, jsonString, "application/json");
                var clientLoginRes = JsonConvert.DeserializeObject<TorlaVexLoginInfo>(content);
                dynamic userInfoStr = clientLoginRes.data;
                if (userInfoStr is string)
                {
                    userInfoStr = null;
                    return;
                }
                else
                {
                    userInfoStr = JsonConvert.DeserializeObject<TorlaVexLoginInfo.TorlaVexUserInfo>(userInfoStr.ToString());
                }
                PaymentConfig.NPUser.fakeUserId = userInfoStr.userId;
                PaymentConfig.NPUser.accessToken = userInfoStr.accessToken;
                PaymentConfig.NPUser.isVip = userInfoStr.isR;
                PaymentConfig.NPUser.timeExpire = userInfoStr.timeExpire;
                CheckVipState();
            }
        }

        /// <summary>
        /// Switches to the user panel, shows name and VIP or ordinary status, sets
        /// EasyPayHelper.IsVip only when VIP, and persists the login.
        /// </summary>
        private void CheckVipState()
        {
            gdLogin.Visibility = Visibility.Collapsed;
            spUserInfo.Visibility = Visibility.Visible;
            tbUserName.Text = PaymentConfig.NPUser.fakeUserId;
            if (PaymentConfig.NPUser.isVip)
            {
                EasyPayHelper.IsVip = true;
                tbVipState.Text = Convert.ToDateTime(PaymentConfig.NPUser.timeExpire).ToString("yyyy.MM.dd") + " 到期";
                bdBuy.Visibility = Visibility.Collapsed;
                imgCommon.Visibility = Visibility.Collapsed;
                imgVip.Visibility = Visibility.Visible;
            }
            else
            {
                tbVipState.Text = "普通用户";
                bdBuy.Visibility = Visibility.Visible;
                imgCommon.Visibility = Visibility.Visible;
                imgVip.Visibility = Visibility.Collapsed;
            }
            // Despite the .xml name, the file holds JSON with fakeUserId and accessToken; LogOut
            // deletes the same path.
            Dictionary<string, string> paymentConfig = new Dictionary<string, string>();
            paymentConfig.Add("fakeUserId", PaymentConfig.NPUser.fakeUserId);
            paymentConfig.Add("accessToken", PaymentConfig.NPUser.accessToken);
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "recorderLoginInfo.xml"), JsonConvert.SerializeObject(paymentConfig));
        }

        /// <summary>
        /// Handler overload for a mouse event; this.Close() resolves to the parameterless
        /// Window.Close, not back to this method.
        /// </summary>
        private void Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens the VIP purchase window modally over the main window and re-checks login state
        /// after it closes, since a purchase can change it.
        /// </summary>
        private void Buy(object sender, MouseButtonEventArgs e)
        {
            EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-个人中心页面-购买");
            var w = new TorlaVexVIPWindow();
            w.DataContext = new TorlaVexVIPWindowViewModel(w);
            w.Owner = Application.Current.MainWindow;
            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            w.ShowDialog();

            EasyPayHelper.CheckLoginState();



        }

        /// <summary>
        /// Removes the persisted login, clears the user and VIP flag, and shows the login grid. On
        /// LenovoIntermodal it also closes the window and signs out of that platform's SDK.
        /// </summary>
        private void LogOut(object sender, MouseButtonEventArgs e)
        {
            EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-个人中心页面-退出登录");
            string tmpPath = Path.Combine(Path.GetTempPath(), "recorderLoginInfo.xml");
            if (File.Exists(tmpPath))
            {
                File.Delete(tmpPath);
            }
            PaymentConfig.NPUser = null;
            EasyPayHelper.IsVip = false;
            this.gdLogin.Visibility = Visibility.Visible;
            this.spUserInfo.Visibility = Visibility.Collapsed;
            if (PayServicesPlatform.LenovoIntermodal == PaymentConfig.ServicesPlatform)
            {
                this.Close();
                LyHelp.LYSDK_LidLogout();
                LyUserInfo.Instance.Clear();
            }
        }

        /// <summary>
        /// Opens the account-cancellation dialog over this window and logs out only when it returns
        /// DialogResult true.
        /// </summary>
        private void AccountCancellation(object sender, MouseButtonEventArgs e)
        {
            EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-个人中心页面-账号注销");
            AccountCancellationWindow accountCancellationWindow = new AccountCancellationWindow();
            accountCancellationWindow.Owner = this;
            accountCancellationWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            accountCancellationWindow.ShowDialog();
            if (accountCancellationWindow.DialogResult == true)
            {
                // LogOut ignores its arguments, so nulls are acceptable here.
                LogOut(null, null);
            }
        }
    }
}
