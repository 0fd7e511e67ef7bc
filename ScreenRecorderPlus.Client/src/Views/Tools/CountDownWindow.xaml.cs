/*
 * Shows a three-second countdown and then closes itself. Loading the window starts a one-second
 * DispatcherTimer, and each tick shows the current number, sets hc playing and decrements the
 * count.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// CountDownWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CountDownWindow : Window
    {
        private int countSecond = 3;

        DispatcherTimer disTimer = new DispatcherTimer();

        public CountDownWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.disTimer.Tick += new EventHandler(this.disTimer_Tick);
            this.disTimer.Interval = new TimeSpan(0, 0, 1);
            this.disTimer.Start();
        }

        /// <summary>
        /// Ticks one, two and three seconds after load show 3, 2 and 1; the fourth tick finds zero,
        /// stops the timer and closes the window.
        /// </summary>
        private void disTimer_Tick(object sender, EventArgs e)
        {
            if (this.countSecond == 0)
            {
                this.disTimer.Stop();
                this.Close();
                return;
            }

            // A DispatcherTimer already raises Tick on this dispatcher's thread, so Invoke runs
            // the block at once.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.hc.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FDECEA"));
                this.hc.IsPlaying = true;
                this.tbNum.Text = this.countSecond.ToString();
            }));
            countSecond -= 1;
        }
    }
}
