/*
 * Shows the personal center with the signed-in Microsoft user's name and a button that opens the
 * VIP purchase window. Window_Loaded first puts up the common-user text and icon, then
 * CheckMircoSoftVipState fills in the name from PaymentConfig.msUserInfo. When the purchase dialog
 * closes with true, the name lookup runs again.
 */
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.Microsoft;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.ViewModels.Microsoft;
using System;
using ScreenRecorderPlus.Core.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ScreenRecorderPlus.EasyPay.Views.Microsoft
{
    /// <summary>
    /// MSPersonalCenterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MSPersonalCenterWindow : Window
    {
        public MSPersonalCenterWindow()
        {
            InitializeComponent();
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-个人中心页面");

            // The defaults are set before the asynchronous lookup starts, so the window shows a
            // complete common-user state while the names load.
            tbPayBtn.Text = LanguageHelper.GetValue("OpenVIP");
            tbVipState.Text = LanguageHelper.GetValue("CommonUser");
            imgCommon.Visibility = Visibility.Visible;
            imgVip.Visibility = Visibility.Collapsed;

            CheckMircoSoftVipState();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RevisonNewMSVipWindow window = new RevisonNewMSVipWindow();
            window.DataContext = new MSVipWindowViewModel(window);
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();

            // Only a true result re-reads the user. A cancel or close leaves the shown name as it
            // is.
            if (window.DialogResult == true)
            {
                CheckMircoSoftVipState();
            }
        }

        /// <summary>
        /// As async void, this method returns to Window_Loaded at its first await. The rest
        /// continues on the UI thread, which is why it can set tbUserName directly.
        /// </summary>
        async private void CheckMircoSoftVipState()
        {
            if (PaymentConfig.msUserInfo != null)
            {
                // Each property is cast with as, so a missing or non-string value becomes null and
                // concatenates as empty. Two nulls leave just a single space.
                string fistName = await PaymentConfig.msUserInfo.GetPropertyAsync("FirstName") as string;
                string LastName = await PaymentConfig.msUserInfo.GetPropertyAsync("LastName") as string;
                this.tbUserName.Text = fistName + " " + LastName;
            }

            // IsNullOrWhiteSpace covers both an empty text, when no user info exists, and the lone
            // space left by two missing names.
            if (string.IsNullOrWhiteSpace(tbUserName.Text))
            {
                tbUserName.Text = "User";
            }
        }
    }
}
