using System.Windows;

namespace ScreenRecorderPlus.EasyPay.Views
{
    /// <summary>
    /// Tells a VIP until when the membership runs, instead of a purchase page.
    /// </summary>
    public partial class VipInfoTip : Window
    {
        public VipInfoTip(string expiry)
        {
            InitializeComponent();
            tbExpire.Text = expiry + " 到期";
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
