/*
 * Asks the user to confirm a deletion. One button sets DialogResult true, while the other button
 * and a click on the image set it false; either value closes a window opened with ShowDialog and
 * becomes that call's result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// AskDeleteWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AskDeleteWindow : Window
    {
        public AskDeleteWindow()
        {
            InitializeComponent();
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
