using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ScreenRecorderPlus.EasyPay.ViewModels;

namespace ScreenRecorderPlus.EasyPay.Views
{
    /// <summary>
    /// The VIP purchase dialog: plans, coupon, WeChat/Alipay code. Its view model (VipPurchaseBViewModel) is handed in by the dialog.
    /// </summary>
    public partial class VipPurchaseBView : UserControl
    {
        public VipPurchaseBView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as VipPurchaseBViewModel)?.LoadCommand.Execute(null);
        }

        /// <summary>
        /// A plan the user clicked gets its payment code.
        /// </summary>
        private void Prices_MouseUp(object sender, MouseButtonEventArgs e)
        {
            (DataContext as VipPurchaseBViewModel)?.PriceSelectionChangeCommand.Execute(null);
        }
    }
}
