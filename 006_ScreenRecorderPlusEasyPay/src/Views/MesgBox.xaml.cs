using System.Windows;
using System.Windows.Input;

namespace ScreenRecorderPlus.EasyPay.Views
{
    /// <summary>
    /// The payment part's own notice box: any window can own it.
    /// </summary>
    public partial class MesgBox : Window
    {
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
            if (owner != null && owner.IsLoaded)
            {
                mesgBox.Owner = owner;
            }
            else
            {
                mesgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            mesgBox.ShowDialog();
        }

        private void Close(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
