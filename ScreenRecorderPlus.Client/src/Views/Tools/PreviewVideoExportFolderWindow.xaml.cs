using System.Windows;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// Shows where the edited video was exported; "完成" answers true, closing answers false
    /// (keep editing).
    /// </summary>
    public partial class PreviewVideoExportFolderWindow : Window
    {
        public PreviewVideoExportFolderWindow()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
