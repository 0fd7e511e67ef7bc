/*
 * Opens customer-service pages in the default browser from two buttons; both addresses come from
 * ProductService.
 */
using System.Windows;
using ScreenRecorderPlus.Client.Classes;

namespace ScreenRecorderPlus.Client.Views
{
    /// <summary>
    /// Customer service: the vendor's site and the feedback page.
    /// </summary>
    public partial class CustomerHelperWindow : Window
    {
        public CustomerHelperWindow()
        {
            InitializeComponent();
        }

        private void WebSite_Click(object sender, RoutedEventArgs e)
        {
            new LinkService().Link("https://" + new ProductService().WebSite);
        }

        private void Feedback_Click(object sender, RoutedEventArgs e)
        {
            new LinkService().Link(new ProductService().FeedbackLink);
        }
    }
}
