using ScreenRecorderPlus.Client.ViewModels.MediaLibrary;
using ScreenRecorderPlus.Core.Dtos;
using ScreenRecorderPlus.Core.Services;
using ScreenRecorderPlus.EasyPay;
using ScreenRecorderPlus.EasyPay.Configs;
using System.Windows;
using System.Windows.Controls;
using ScreenRecorderPlus.Core.Configs;
using GoogleAnalysis.Shared;
using NetPowAnalysis;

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

            this.DataContext = new MediaLibraryPageViewModel();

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

    }
}
