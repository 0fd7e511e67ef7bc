using System.Windows;
using System.Windows.Input;

namespace ScreenRecorderPlus.EasyPay.Views
{
    /// <summary>
    /// Told to a member who opens the VIP page: he is VIP until the given day.
    /// </summary>
    public partial class VipInfoTip : Window
    {
        public VipInfoTip(string expireDate)
        {
            InitializeComponent();
            tbExpire.Text = expireDate + " 到期";
        }

        private void Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
