using System.Windows.Controls;

namespace ScreenRecorderPlus.EasyPay.Views
{
    /// <summary>
    /// The 360 purchase dialog (QHVipPurchaseBViewModel): plans, countdown, pay QR code.
    /// </summary>
    public partial class QHVipPurchaseBView : UserControl
    {
        public QHVipPurchaseBView()
        {
            InitializeComponent();
        }
    }
}
