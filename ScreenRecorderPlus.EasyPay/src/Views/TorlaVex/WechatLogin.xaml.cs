/*
 * Signs a user in with WeChat inside an embedded browser. Window_Loaded opens the QR-code login
 * page, and _webBrowser_Navigating watches for the redirect back to the configured site. From that
 * redirect it takes the code value, exchanges it through Utils.Get, and parses the JSON answer. On
 * success it stores a new TorlaVexUser in PaymentConfig.NPUser, with the returned openid as
 * realUserId. The DialogResult tells the caller whether the sign-in worked.
 */
using Newtonsoft.Json;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ScreenRecorderPlus.EasyPay.Views.TorlaVex
{
    /// <summary>
    /// WechatLogin.xaml 的交互逻辑
    /// </summary>
    public partial class WechatLogin : Window
    {
        public WechatLogin()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The redirect address goes inside a query string, so it is URL-encoded. The state
            // value is fixed.
            _webBrowser.Navigate($"https://open.weixin.qq.com/connect/qrconnect?appid={PaymentConfig.WECHATAPPID}&redirect_uri={Classes.Utils.UrlEncode(PaymentConfig.WECHATREDIRECTURL)}&response_type=code&scope=snsapi_login&state=STATE#wechat_redirect");
        }

        private void _webBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            // Script errors are suppressed again after each completed navigation, so every new
            // page gets the setting.
            Classes.Utils.SuppressScriptErrors(_webBrowser, true);
        }

        private void _webBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Navigating fires before the target loads, so the code is read here. The navigation
            // itself is not cancelled, and any other address loads normally.
            if (e.Uri.OriginalString.Contains("https://www.recorder-vendor.example/"))//跳转成功
            {
                // For a query of ?code=abc&state=STATE this gives code=abc and state=STATE. A pair
                // containing an extra '=' splits into three parts and fails the length check.
                string[] querys = e.Uri.Query.Replace("?", "").Split('&');

                foreach (var query in querys)
                {
                    string[] arr = query.Split('=');
                    if (arr.Count() == 2 && arr[0] == "code")
                    {
                        string wxCode = arr[1];

                        Dictionary<string, string> formData = new Dictionary<string, string>();
                        formData.Add("appid", PaymentConfig.WECHATAPPID);
                        formData.Add("secret", PaymentConfig.WECHATSECRET);
                        formData.Add("code", wxCode);
                        formData.Add("grant_type", "authorization_code");

                        // Utils.Get returns the answer as a string, so the exchange finishes
                        // inside this event handler before the window moves on.
                        string result = Utils.Get(PaymentConfig.WECHATLOGINURL, formData);

                        WXLoginResponse response = JsonConvert.DeserializeObject<WXLoginResponse>(result);
                        // An error answer (e.g. an expired or reused code) has no openid: the
                        // login failed then.
                        if (string.IsNullOrEmpty(response.openid))
                        {
                            this.DialogResult = false;
                            return;
                        }
                        // A new user object replaces any earlier NPUser, and only realUserId is
                        // filled in here.
                        PaymentConfig.NPUser = new TorlaVexUser();
                        PaymentConfig.NPUser.realUserId = response.openid;

                        // Setting DialogResult ends the dialog, so ShowDialog in the caller
                        // returns true.
                        this.DialogResult = true;
                    }
                }
            }
        }
    }
}
