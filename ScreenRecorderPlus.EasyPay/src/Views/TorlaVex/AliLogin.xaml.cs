/*
 * Signs a user in with Alipay by loading the Alipay OAuth authorization page in an embedded
 * browser and watching where it navigates. When the browser heads to an HTTPS URL on one fixed
 * host, the query string is split into key=value pairs and the userId value is taken. A non-empty
 * userId replaces PaymentConfig.NPUser with a new user holding only that id and closes the dialog
 * with DialogResult true. An empty one shows an error and closes it with false.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using Newtonsoft.Json;

namespace ScreenRecorderPlus.EasyPay.Views.TorlaVex
{
    /// <summary>
    /// AliLogin.xaml 的交互逻辑
    /// </summary>
    public partial class AliLogin : Window
    {
        public AliLogin()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // app_id and redirect_uri are inserted from PaymentConfig as they are, without URL
            // escaping.
            _webBrowser.Navigate(string.Format("https://openauth.alipay.com/oauth2/publicAppAuthorize.htm?app_id={0}&scope=auth_user&redirect_uri={1}", PaymentConfig.ALIAPPID, PaymentConfig.ALIREDIRECTURL));
        }

        private void _webBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            // Applied again after every navigation so that script errors are suppressed on each
            // page that loads.
            Utils.SuppressScriptErrors(this._webBrowser, true);
        }

        /// <summary>
        /// webbrowser跳转url捕获
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _webBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.Uri != null && e.Uri.IsAbsoluteUri
                && e.Uri.Scheme == Uri.UriSchemeHttps
                && string.Equals(e.Uri.Host, "pay.camoryapps.com", StringComparison.OrdinalIgnoreCase))
            {
                // Uri.Query starts with '?', so element 1 is the text after it; for example,
                // "?userId=42&x=1" gives "userId=42&x=1".
                var query = e.Uri.Query.Split(new char[] { '?' })[1];
                var temp = query.Split(new char[] { '&' });
                foreach (var item in temp)
                {
                    var subTemp = item.Split(new char[] { '=' });
                    // A pair must split into exactly two parts, so a "userId" with no '=' or with
                    // another '=' in its value is skipped.
                    if (subTemp.Count() == 2 && subTemp[0] == "userId")
                    {
                        var userId = subTemp[1];

                        // Ends the browser session before the result is handled, so the current
                        // session does not carry over into a later login.
                        Utils.InternetSetOption(IntPtr.Zero, Utils.INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);

                        if (!string.IsNullOrEmpty(userId))
                        {
                            PaymentConfig.NPUser = new TorlaVexUser();
                            PaymentConfig.NPUser.realUserId = userId;
                            // Setting DialogResult on a window shown with ShowDialog closes it and
                            // hands the value back to the caller.
                            this.Dispatcher.Invoke(new System.Action(() =>
                            {
                                DialogResult = true;
                            }));
                        }
                        else
                        {
                            this.Dispatcher.Invoke(new System.Action(() =>
                            {
                                MesgBox.ShowDialog("登陆失败请重试", this);
                                DialogResult = false;
                            }));
                        }
                    }
                }

            }
        }
    }
}
