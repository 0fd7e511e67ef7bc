/*
 * A short hint popup that shows the given text and closes itself with a one-second
 * DispatcherTimer.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// PromptPopup.xaml 的交互逻辑
    /// </summary>
    public partial class PromptPopup : Window
    {
        public PromptPopup(string hintContent)
        {
            this.InitializeComponent();
            this.tbHint.Text = hintContent;
        }
        /// <summary>
        /// Starting at 1, the first tick decrements to 0 and the second tick closes, so the popup
        /// stays up about two seconds.
        /// </summary>
        private int countSecond = 1;
        private DispatcherTimer disTimer = new DispatcherTimer();
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            disTimer.Tick += new EventHandler(disTimer_Tick);
            disTimer.Interval = new TimeSpan(0, 0, 1);
            disTimer.Start();
        }

        private void disTimer_Tick(object sender, EventArgs e)
        {
            if (countSecond == 0)
            {
                // The timer is stopped first, so no further tick acts on the closed window.
                this.disTimer.Stop();
                this.Close();
            }
            else
            {
                countSecond--;
            }
        }
    }
}
