/*
 * A message window that shows a text. The static ShowDialog shows it modally over an owner it
 * expects to be a MainWindow, and turns that window's gdMask overlay on and off around the
 * blocking call.
 */
using System.Windows;
using System.Windows.Input;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// MesgBox.xaml 的交互逻辑
    /// </summary>
    public partial class MesgBox : Window
    {
        public MesgBox()
        {
            InitializeComponent();
        }

        public MesgBox(string content)
        {
            InitializeComponent();
            tbInfo.Text = content;
        }

        /// <summary>
        /// 展示通知
        /// </summary>
        public static void ShowDialog(string content, Window owner)
        {
            MesgBox mesgBox = new MesgBox(content);
            mesgBox.Owner = owner;
            (owner as MainWindow).gdMask.Visibility = Visibility.Visible;
            // ShowDialog blocks until the box closes, so the mask is hidden only after the user
            // dismisses it.
            mesgBox.ShowDialog();
            (owner as MainWindow).gdMask.Visibility = Visibility.Hidden;
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The close image and the OK button both just close the box.
            Close();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
