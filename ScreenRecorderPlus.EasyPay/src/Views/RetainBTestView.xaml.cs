using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ScreenRecorderPlus.EasyPay.ViewModels;

namespace ScreenRecorderPlus.EasyPay.Views
{
    /// <summary>
    /// The retention offer shown when the VIP purchase dialog closes. Its view model (RetainBTestViewModel) is handed in by the dialog.
    /// </summary>
    public partial class RetainBTestView : UserControl
    {
        public RetainBTestView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as RetainBTestViewModel)?.LoadCommand.Execute(null);
        }
    }
}
