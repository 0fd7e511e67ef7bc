/*
 * A promotion popup that either closes, or opens the VIP window through EasyPayHelper and then
 * closes itself.
 */
using ScreenRecorderPlus.EasyPay;
using System.Windows;
using System.Windows.Input;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// PromotionOfPopups.xaml 的交互逻辑
    /// </summary>
    public partial class PromotionOfPopups : Window
    {
        public PromotionOfPopups()
        {
            this.InitializeComponent();
        }

        private void Close(object sender, MouseButtonEventArgs e)
        {
            // This private handler takes event arguments, so the parameterless call resolves to
            // Window.Close rather than back to itself.
            this.Close();
        }

        private void OpenVip(object sender, RoutedEventArgs e)
        {
            EasyPayHelper.ShowVipWindow();
            this.Close();
        }
    }
}
