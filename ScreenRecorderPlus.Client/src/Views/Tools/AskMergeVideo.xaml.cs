using System.Windows;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// Asked when editing ends with cuts but no deleted part: true ends the editing.
    /// </summary>
    public partial class AskMergeVideo : Window
    {
        public AskMergeVideo()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
