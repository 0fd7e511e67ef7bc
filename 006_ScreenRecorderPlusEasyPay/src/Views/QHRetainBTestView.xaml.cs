using System.Windows.Controls;

namespace ScreenRecorderPlus.EasyPay.Views
{
    /// <summary>
    /// The 360 retention offer (QHRetainBTestViewModel) shown when the 360 purchase dialog closes.
    /// </summary>
    public partial class QHRetainBTestView : UserControl
    {
        public QHRetainBTestView()
        {
            InitializeComponent();
        }
    }
}
