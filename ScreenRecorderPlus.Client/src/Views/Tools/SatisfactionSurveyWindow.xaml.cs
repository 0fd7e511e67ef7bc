/*
 * A toast-style satisfaction prompt docked to the bottom-right of the work area. On load it slides
 * its Left position in from the right edge, then starts a 10-second timer that dismisses it unless
 * the mouse is over it. Either answer image reports the choice to both analytics services, clears
 * the ShowSatisfactionSurveyWindow setting and saves it, then slides out. The close image and the
 * timer take the same slide-out path, and the window closes when that animation completes.
 */
using GalaSoft.MvvmLight.Ioc;
using GoogleAnalysis.Shared;
using NetPowAnalysisUnite;
using ScreenRecorderPlus.Core.Configs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// 满意度调查窗口
    /// </summary>
    public partial class SatisfactionSurveyWindow : Window
    {
        /// <summary>
        /// Created only after the slide-in finishes, so it is null until then; Stop and the mouse
        /// overrides check for null.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer;
        public SatisfactionSurveyWindow()
        {
            InitializeComponent();
            // Keeps the bottom edge on the work area bottom whenever the size changes; for
            // example, a 200-high window on a work area ending at 1040 gets Top 840.
            SizeChanged += (o, e) =>
            {
                this.Top = SystemParameters.WorkArea.Bottom - this.ActualHeight;

            };
        }

        private void ImgClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Stop();
        }

        private void ImgGood_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AnalysisServices.SendSatisfaction($"{"录屏"}-{"满意"}");
            NetPowAnalysisManager.ReportSatisfactionSurvey("true", "screenrecord");
            // Persisting the cleared flag records that an answer was given, before the window
            // slides away.
            SettingConfigSingletonProvider.GetInstance.ShowSatisfactionSurveyWindow = false;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
            Stop();
        }

        private void ImgBad_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            AnalysisServices.SendSatisfaction($"{"录屏"}-{"不满意"}");
            NetPowAnalysisManager.ReportSatisfactionSurvey("false", "screenrecord");
            SettingConfigSingletonProvider.GetInstance.ShowSatisfactionSurveyWindow = false;
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
            Stop();
        }

        #region Animations

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // From is the work area width, which starts the window off-screen to the right when
            // the work area begins at x 0; HoldEnd keeps Left at its docked value after the
            // animation.
            DoubleAnimation doubleanimation = new DoubleAnimation
            {
                From = SystemParameters.WorkArea.Width,
                To = SystemParameters.WorkArea.Right - this.ActualWidth,
                Duration = new Duration(TimeSpan.FromMilliseconds(300)),
                EasingFunction = new PowerEase
                {
                    EasingMode = EasingMode.EaseInOut
                },
                FillBehavior = FillBehavior.HoldEnd
            };
            //显示完后启动计时器
            doubleanimation.Completed += (a, b) =>
            {
                StartCloseTimer();
            };
            //启动移动动画
            BeginAnimation(Window.LeftProperty, doubleanimation, HandoffBehavior.Compose);
        }

        private void StartCloseTimer()
        {
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(10);
            timer.Tick += new EventHandler(TimerTick);
            timer.Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            Stop();
        }

        private void Stop()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Tick -= new EventHandler(TimerTick);
            }
            // FillBehavior.Stop drops the animated Left once done, but the window is closed at
            // that moment anyway.
            DoubleAnimation doubleanimation = new DoubleAnimation
            {
                From = SystemParameters.WorkArea.Right - this.ActualWidth,
                To = SystemParameters.WorkArea.Width,
                Duration = new Duration(TimeSpan.FromMilliseconds(300)),
                EasingFunction = new PowerEase
                {
                    EasingMode = EasingMode.EaseInOut
                },
                FillBehavior = FillBehavior.Stop
            };
            doubleanimation.Completed += Doubleanimation_Completed;
            BeginAnimation(Window.LeftProperty, doubleanimation, HandoffBehavior.Compose);
        }

        private void Doubleanimation_Completed(object sender, EventArgs e)
        {
            Close();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Hovering pauses the countdown; leaving restarts it, and DispatcherTimer.Start counts
            // a full 10 seconds again.
            timer?.Stop();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            timer?.Start();
        }

        #endregion
    }
}
