using System.Windows;
using ScreenRecorderPlus.EasyPay.ViewModels;

namespace ScreenRecorderPlus.EasyPay.Views
{
    /// <summary>
    /// WeChat official-account QR sign-in and the account view of the 360 build (PublicAccountLoginViewModel).
    /// </summary>
    public partial class PublicAccountLogin : Window
    {
        public PublicAccountLogin(Window owner)
        {
            InitializeComponent();
            var viewModel = new PublicAccountLoginViewModel { ThisWindow = this };
            viewModel.CloseAction = Close;
            DataContext = viewModel;
        }
    }
}
