using System.Windows.Controls;

namespace ScreenRecorderPlus.EasyPay.Views
{
    /// <summary>
    /// The retention offer (RetainBTestViewModel) shown when the purchase dialog closes.
    /// </summary>
    public partial class RetainBTestView : UserControl
    {
        public RetainBTestView()
        {
            InitializeComponent();
        }
    }
}
