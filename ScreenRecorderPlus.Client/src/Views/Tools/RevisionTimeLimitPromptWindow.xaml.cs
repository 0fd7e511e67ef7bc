/*
 * A prompt with upgrade options that sends an analytics event when it is created and another on
 * its purchase button. The button opens the VIP window and leaves the prompt open, while the close
 * image sets DialogResult to false, which closes a window shown with ShowDialog.
 */
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.EasyPay;
using GoogleAnalysis.Shared;
using System.Windows;
using System.Windows.Input;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// RevisionTimeLimitPromptWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RevisionTimeLimitPromptWindow : Window
    {
        public RevisionTimeLimitPromptWindow()
        {
            this.InitializeComponent();
            AnalysisServices.SendNewDataBuriedPoint($"录屏-非会员10分钟弹窗页面");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint($"录屏-非会员10分钟弹窗页面-立即抢购");
            // The prompt stays open behind the VIP window.
            EasyPayHelper.ShowVipWindow();
        }

        private void Close(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
