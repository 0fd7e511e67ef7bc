using System.Windows.Controls;

namespace ScreenRecorderPlus.EasyPay.Views
{
    /// <summary>
    /// The purchase dialog (VipPurchaseBViewModel): plans, countdown, WeChat / Alipay QR code.
    /// </summary>
    public partial class VipPurchaseBView : UserControl
    {
        public VipPurchaseBView()
        {
            InitializeComponent();
        }
    }
}
