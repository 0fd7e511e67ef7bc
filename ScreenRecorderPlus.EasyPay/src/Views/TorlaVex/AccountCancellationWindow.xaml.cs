/*
 * Lets the signed-in user cancel their account through a two-step dialog. Opening the window
 * records a tracking event, and clicking the cancel control reveals the gdConfirm panel. The final
 * button is enabled only while tbConfirm holds an exact confirmation phrase. Pressing it builds a
 * signed request from the current PaymentConfig user and keys, posts it as JSON, and closes the
 * window with DialogResult true on success. Any exception or unsuccessful reply keeps the dialog
 * open with an error message, while the close control ends it with DialogResult false.
 */
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;

namespace ScreenRecorderPlus.EasyPay.Views.TorlaVex
{
    /// <summary>
    /// AccountCancellationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AccountCancellationWindow : Window
    {
        public AccountCancellationWindow()
        {
            InitializeComponent();

            //页面埋点
            EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-个人中心页面-注销账号");
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close(object sender, MouseButtonEventArgs e)
        {
            // DialogResult false tells the ShowDialog caller that no cancellation took place.
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// 二次确认弹窗
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AccountCancellation(object sender, MouseButtonEventArgs e)
        {
            // Only reveals the confirmation panel; nothing is sent to the server until the
            // DoCancellation button handler runs.
            gdConfirm.Visibility = Visibility.Visible;
            //页面埋点
            EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-账号注销页面-注销账号弹窗-确认注销");
        }

        /// <summary>
        /// 关闭二次确认弹窗
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseConfirm(object sender, MouseButtonEventArgs e)
        {
            gdConfirm.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 确认是否正确输入，开启注销按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbConfirm_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The comparison is exact, so extra spaces or a partial phrase leave the button
            // disabled; every edit re-evaluates it.
            if (tbConfirm.Text == "我确认要注销")
            {
                btnDoCancellation.IsEnabled = true;
            }
            else
            {
                btnDoCancellation.IsEnabled = false;
            }
        }

        /// <summary>
        /// 注销
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoCancellation(object sender, RoutedEventArgs e)
        {
            // The phrase is checked again here, so the request is sent only if the text box still
            // holds it when the button fires.
            if (tbConfirm.Text == "我确认要注销")
            {
                try
                {
                    // The HTTP call returns its reply as a string, so the window waits on it until
                    // it answers or throws.
                    DoCancellation();
                }
                catch (Exception)
                {
                    // The account is not cancelled: the dialog stays open and says so.
                    MesgBox.ShowDialog("网络错误，请稍后再试", this);
                    return;
                }
                // Reached only when DoCancellation returned without throwing, that is, when the
                // server replied with succ true.
                this.DialogResult = true;
                this.Close();
            }
        }

        /// <summary>
        /// 发送请求
        /// </summary>
        private void DoCancellation()
        {
            //发送注销请求
            AccountCancellationParameters accountCancellationParameters = new AccountCancellationParameters();
            accountCancellationParameters.accessToken = PaymentConfig.NPUser.accessToken;
            accountCancellationParameters.packageName = PaymentConfig.PACKAGE_NAME;
            // The GUID's 32 hex digits with dashes removed; Substring keeps all 32, giving a fresh
            // nonce for each request.
            accountCancellationParameters.noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
            accountCancellationParameters.timestamp = Utils.GetTimeStamp();
            // The signature is computed from the nonce, the timestamp and KEY, so both fields must
            // be set before this call and left unchanged afterwards.
            accountCancellationParameters.sign = Utils.GetSign(accountCancellationParameters.noncestr, accountCancellationParameters.timestamp, PaymentConfig.KEY);
            accountCancellationParameters.head = new Head();
            accountCancellationParameters.head.flavorName = "windows";
            // head.packagename mirrors packageName so both copies in the JSON body agree.
            accountCancellationParameters.head.packagename = accountCancellationParameters.packageName;
            accountCancellationParameters.head.versioncode = PaymentConfig.Lantanex_AUTH_PackageVersionCode;
            string param = Newtonsoft.Json.JsonConvert.SerializeObject(accountCancellationParameters);
            // The reply is read as TorlaVexLoginInfo only for its succ and msg fields.
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<TorlaVexLoginInfo>(Utils.SendHttpRequest(PaymentConfig.ACCOUNT_CANCELLATIONURL, param, "application/json"));
            // An error answer (e.g. an expired token) is a failed cancellation too.
            if (result == null || !result.succ)
            {
                // The server message, possibly null, becomes the exception text; the caller
                // discards it and shows its own generic message.
                throw new Exception(result?.msg);
            }
        }
    }
}
