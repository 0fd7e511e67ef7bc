using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ScreenRecorderPlus.EasyPay.ViewModels;

namespace ScreenRecorderPlus.EasyPay.Views
{
    /// <summary>
    /// The 360 platform's VIP purchase dialog: plans, coupon, payment code. Its view model (QHVipPurchaseBViewModel) is handed in by the dialog.
    /// </summary>
    public partial class QHVipPurchaseBView : UserControl
    {
        public QHVipPurchaseBView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as QHVipPurchaseBViewModel)?.LoadCommand.Execute(null);
        }

        /// <summary>
        /// A plan the user clicked gets its payment code.
        /// </summary>
        private void Prices_MouseUp(object sender, MouseButtonEventArgs e)
        {
            (DataContext as QHVipPurchaseBViewModel)?.PriceSelectionChangeCommand.Execute(null);
        }
    }
}
