/*
 * Code-behind of the promotion window: both of its buttons close it, and the VIP button first
 * opens the VIP window through EasyPayHelper.
 */
using System.Windows;
using ScreenRecorderPlus.EasyPay;

namespace ScreenRecorderPlus.Client.Views.Tools.DoubleEleven
{
    /// <summary>
    /// The activity promotion with its countdown (DoubleElevenViewModel).
    /// </summary>
    public partial class DoubleElevenWindown : Window
    {
        public DoubleElevenWindown()
        {
            InitializeComponent();
        }

        private void OpenVip(object sender, RoutedEventArgs e)
        {
            EasyPayHelper.ShowVipWindow();
            // This window closes only after ShowVipWindow has returned.
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
