// Stand-in for the NetPow_UserFeedBack library: a plain WPF dialog that asks for an evaluation and a contact
// number, and hands them back to the caller.
using System.Windows;
using System.Windows.Controls;

namespace NetPow_UserFeedBack
{
    public class FeedBackResult
    {
        public int CustomKind { get; set; }
        public string Evaluation { get; set; }
        public string ContactNo { get; set; }
    }

    public class FeedBackService
    {
        public static FeedBackService Instance { get; } = new FeedBackService();

        /// <summary>Shows the dialog; null when the user closes it without submitting.</summary>
        public FeedBackResult ShowFeedBackWindows(int customKind)
        {
            var window = new FeedbackWindow();
            if (window.ShowDialog() != true)
            {
                return null;
            }
            return new FeedBackResult { CustomKind = customKind, Evaluation = window.Evaluation, ContactNo = window.ContactNo };
        }
    }

    public class FeedbackWindow : Window
    {
        private readonly TextBox evaluation = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = 80 };
        private readonly TextBox contact = new TextBox();

        public string Evaluation => evaluation.Text;
        public string ContactNo => contact.Text;

        public FeedbackWindow()
        {
            Title = "意见反馈";
            Width = 360;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var submit = new Button { Content = "提交", IsDefault = true, Margin = new Thickness(0, 8, 0, 0) };
            submit.Click += (sender, e) => DialogResult = true;
            Content = new StackPanel
            {
                Margin = new Thickness(12),
                Children = { new TextBlock { Text = "您的评价" }, evaluation, new TextBlock { Text = "联系方式" }, contact, submit },
            };
        }
    }
}
