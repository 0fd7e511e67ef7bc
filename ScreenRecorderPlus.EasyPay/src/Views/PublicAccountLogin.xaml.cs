using System.Windows;
using ScreenRecorderPlus.EasyPay.ViewModels;

namespace ScreenRecorderPlus.EasyPay.Views
{
    /// <summary>
    /// The 360 platform's account window: the account when signed in, else the WeChat official
    /// account's QR code, polled until the user has scanned it.
    /// </summary>
    public partial class PublicAccountLogin : Window
    {
        public PublicAccountLogin(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            // The window is no Dialog, so its buy button's CloseAction closes it here.
            DataContext = new PublicAccountLoginViewModel { ThisWindow = this, CloseAction = Close };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ((PublicAccountLoginViewModel)DataContext).LoadCommand.Execute(null);
        }
    }
}
