/*
 * Hosts the QR login dialog in front of the main window and gives its view model a reference back
 * to the window. It starts loading the QR code once the window has loaded, and closes when the
 * image is clicked.
 */
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Configs;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ScreenRecorderPlus.EasyPay.ViewModels.TorlaVex
{
    public partial class NewUserLoginCodeWindow : Window
    {
        public NewUserLoginCodeWindow()
        {
            InitializeComponent();
            // As the owner, the main window keeps this dialog in front of it and closes it when
            // the main window closes.
            Owner = Application.Current.MainWindow;
            DataContext = new NewUserLoginCodeViewModel()
            {
                ThisWindow = this
            };
        }
        
        /// <summary>
        /// Runs LoadCommand after the constructor, so ThisWindow is already set when the polling
        /// loop may close it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ((NewUserLoginCodeViewModel)DataContext).LoadCommand.Execute(null);
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stops the view model's polling loop too.
            ((NewUserLoginCodeViewModel)DataContext).IsClose = true;
            this.Close();
        }
    }
   
}
