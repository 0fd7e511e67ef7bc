using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NetPowAnalysisUnite;

namespace ScreenRecorderPlus.Client.Views
{
    /// <summary>
    /// The VIP complaints and suggestions page; a submission is reported like the VIP feedback
    /// the exit survey sends (kind 2).
    /// </summary>
    public partial class ComplaintControl : UserControl
    {
        public ComplaintControl()
        {
            InitializeComponent();
        }

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(tbContent.Text))
                return;
            NetPowAnalysisManager.ReportCustomEvent("FeedBack", new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>("CustomKind", 2),
                new KeyValuePair<string, object>("Evalution", tbContent.Text),
                new KeyValuePair<string, object>("ContactNo", tbContact.Text),
            });
            tbContent.Text = "";
            tbSubmitted.Visibility = Visibility.Visible;
        }
    }
}
