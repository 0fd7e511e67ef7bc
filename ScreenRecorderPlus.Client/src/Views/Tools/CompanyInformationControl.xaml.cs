/*
 * Shows product details bound to a new ProductService. A button click opens a link built from the
 * button's Tag followed by its Content: Tag "abc" and Content "def" give "abcdef".
 */
using System.Windows;
using System.Windows.Controls;
using ScreenRecorderPlus.Client.Classes;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// CompanyInformationControl.xaml 的交互逻辑
    /// </summary>
    public partial class CompanyInformationControl : UserControl
    {
        public CompanyInformationControl()
        {
            InitializeComponent();

            this.DataContext= new ProductService();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button bt =sender as Button;

            new LinkService().Link($"{bt.Tag}{bt.Content}");
        }
    }
}
