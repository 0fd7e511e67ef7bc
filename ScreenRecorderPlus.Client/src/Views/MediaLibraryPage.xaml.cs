/*
 * Code-behind for a media library page that binds to the shared view model, shows a satisfaction
 * survey bar while a saved setting flag is set, and handles the buttons for each file. Each file
 * handler finds its file through the clicked element's DataContext. Play and open-folder hand the
 * path to the shell. Delete and repair open a modal dialog and then reload the view model's video
 * list, so the page shows the files that are on disk after the dialog closes.
 */
using ScreenRecorderPlus.Client.ViewModels.MediaLibrary;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ScreenRecorderPlus.Client.Views.Tools;
using ScreenRecorderPlus.Core.Configs;
using GoogleAnalysis.Shared;
using NetPowAnalysisUnite;

namespace ScreenRecorderPlus.Client.Views
{
    /// <summary>
    /// MediaLibraryPage.xaml 的交互逻辑
    /// </summary>
    public partial class MediaLibraryPage : UserControl
    {
        public MediaLibraryPage()
        {
            InitializeComponent();

            // The page uses the shared locator instance, so the GetVideoFiles calls below refresh
            // the same view model the page is bound to.
            this.DataContext = App.Locator.MediaLibraryPageViewModel;

            // The survey bar starts collapsed in XAML and is shown only while the saved flag is
            // still set.
            if (SettingConfigSingletonProvider.GetInstance.ShowSatisfactionSurveyWindow)
            {
                gdSatisfactionSurvey.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void Cancel(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Closing without rating also clears and saves the flag, so the survey does not come
            // back on later launches.
            SettingConfigSingletonProvider.GetInstance.ShowSatisfactionSurveyWindow = false;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
            gdSatisfactionSurvey.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void Bad(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A rating is sent to both analytics services, then the flag is cleared and saved
            // exactly as in Cancel.
            AnalysisServices.SendSatisfaction($"{"录屏"}-{"不满意"}");
            NetPowAnalysisManager.ReportSatisfactionSurvey("false", "screenrecord");
            SettingConfigSingletonProvider.GetInstance.ShowSatisfactionSurveyWindow = false;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
            gdSatisfactionSurvey.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void Good(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Same as Bad, with the positive rating in both reports.
            AnalysisServices.SendSatisfaction($"{"录屏"}-{"满意"}");
            NetPowAnalysisManager.ReportSatisfactionSurvey("true", "screenrecord");
            SettingConfigSingletonProvider.GetInstance.ShowSatisfactionSurveyWindow = false;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
            gdSatisfactionSurvey.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// This relies on each file button sitting in an item template whose DataContext is a
        /// FileItemViewModel that the button inherits.
        /// </summary>
        private static FileItemViewModel ItemOf(object sender)
        {
            return (sender as FrameworkElement).DataContext as FileItemViewModel;
        }

        private void Play_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute makes Windows open the recording with its associated application
            // instead of trying to run it as a program.
            Process.Start(new ProcessStartInfo(ItemOf(sender).ThisFile.FullName) { UseShellExecute = true });
        }

        private void OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            // The "/select," switch opens the containing folder with the file highlighted, and the
            // quotes keep a path with spaces as one argument.
            Process.Start("Explorer.exe", $" /select, \"{ItemOf(sender).ThisFile.FullName}\"");
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            var item = ItemOf(sender);
            // ShowDialog returns a nullable bool, so only an explicit true counts as confirmation;
            // false or null leaves the file in place.
            if (new AskDeleteWindow { Owner = Window.GetWindow(this) }.ShowDialog() == true)
            {
                // The existence check skips deleting a file already removed elsewhere, but the
                // list is still reloaded so a stale entry disappears.
                if (File.Exists(item.ThisFile.FullName))
                {
                    File.Delete(item.ThisFile.FullName);
                }
                App.Locator.MediaLibraryPageViewModel.GetVideoFiles();
            }
        }

        private void Repair_Click(object sender, RoutedEventArgs e)
        {
            // The path is passed through a static property set before the dialog opens, and the
            // list reloads after the modal dialog closes whatever its outcome.
            FileItemViewModel.RepairVideoPath = ItemOf(sender).ThisFile.FullName;
            new RepairWindow { Owner = Window.GetWindow(this) }.ShowDialog();
            App.Locator.MediaLibraryPageViewModel.GetVideoFiles();
        }
    }
}
