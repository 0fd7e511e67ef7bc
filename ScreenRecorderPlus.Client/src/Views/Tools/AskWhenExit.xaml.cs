/*
 * Offers a choice when closing. Exit_Click sets DialogResult true, while Minimum_Click and the
 * image click set it false, so a ShowDialog caller gets true only from Exit_Click and false from
 * the other two.
 */
using System.Windows;
using System.Windows.Controls;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// AskWhenExit.xaml 的交互逻辑
    /// </summary>
    public partial class AskWhenExit : Window
    {
        public AskWhenExit()
        {
            InitializeComponent();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Minimum_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Image_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
