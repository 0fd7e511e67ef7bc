using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ScreenRecorderPlus.EasyPay.ViewModels;

namespace ScreenRecorderPlus.EasyPay.Views
{
    /// <summary>
    /// The 360 platform's retention offer shown when its purchase dialog closes. Its view model (QHRetainBTestViewModel) is handed in by the dialog.
    /// </summary>
    public partial class QHRetainBTestView : UserControl
    {
        public QHRetainBTestView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as QHRetainBTestViewModel)?.LoadCommand.Execute(null);
        }
    }
}
