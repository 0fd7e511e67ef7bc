/*
 * Wraps MediaElement in bindable dependency properties so a view model can drive playback without
 * touching the control. Changing VideoState calls Play, Pause or Stop and starts or stops a 30 ms
 * DispatcherTimer. Each tick copies Position into the two-way CurrentTime; the first tick first
 * seeks to CurrentTimeSetter. Writing CurrentTimeSetter seeks immediately. When media opens,
 * TotalTime and the slider scale TotalTickFrequency are filled in. When media ends, playback
 * starts over from the beginning.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System;

namespace ScreenRecorderPlus.Client.ViewModels.VideoEditing
{
    public class OverrideMediaElement : MediaElement
    {
        /// <summary>
        /// Stays true until the first timer tick, which applies CurrentTimeSetter as the start
        /// position and then clears it.
        /// </summary>
        private bool _isFirstPlay = true;
        public bool IsFirstPlay
        {
            get => _isFirstPlay;
            set
            {
                _isFirstPlay = value;
                OnPropertyChanged("IsFirstPlay");
            }
        }
        /// <summary>
        /// A 30 ms interval gives about 33 ticks per second. DispatcherTimer ticks on the UI
        /// thread, so reading Position and writing dependency properties there needs no
        /// marshalling.
        /// </summary>
        private readonly DispatcherTimer timer = new DispatcherTimer();
        public event PropertyChangedEventHandler PropertyChanged;
        public static readonly DependencyProperty TotalTickFrequencyProperty = DependencyProperty.Register(
            "TotalTickFrequency", typeof(double), typeof(OverrideMediaElement), new PropertyMetadata(default(double)));

        /// <summary>
        /// Property callbacks run only when the value changes, so the default 0 is never pushed to
        /// SpeedRatio; only a value that is actually set is forwarded.
        /// </summary>
        public static readonly DependencyProperty VideoSpeedRatioProperty = DependencyProperty.Register(
            "VideoSpeedRatio", typeof(double), typeof(OverrideMediaElement), new PropertyMetadata(default(double), (d, e) => ((MediaElement)d).SpeedRatio = (double)e.NewValue));

        public static readonly DependencyProperty TotalTimeProperty = DependencyProperty.Register(
            "TotalTime", typeof(TimeSpan), typeof(OverrideMediaElement), new PropertyMetadata(TimeSpan.Zero));

        /// <summary>
        /// The timer and the Stop branch of VideoStateChanged write this so the view model can
        /// follow playback.
        /// </summary>
        public static readonly DependencyProperty CurrentTimeProperty = DependencyProperty.Register(
            "CurrentTime", typeof(TimeSpan), typeof(OverrideMediaElement), new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Each change seeks at once. Writing the same time twice raises no callback, so repeating
        /// a seek needs a different value in between.
        /// </summary>
        public static readonly DependencyProperty CurrentTimeSetterProperty = DependencyProperty.Register(
            "CurrentTimeSetter", typeof(TimeSpan), typeof(OverrideMediaElement), new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((OverrideMediaElement)d).Position = (TimeSpan)e.NewValue));

        public static readonly DependencyProperty ToScrubbingEnabledProperty = DependencyProperty.Register(
            "ToScrubbingEnabled", typeof(bool), typeof(OverrideMediaElement), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((MediaElement)d).ScrubbingEnabled = (bool)e.NewValue));

        /// <summary>
        /// The default Pause raises no callback, so the control stays idle until VideoState is set
        /// to another value.
        /// </summary>
        public static readonly DependencyProperty VideoStateProperty = DependencyProperty.Register(
            "VideoState", typeof(VideoState), typeof(OverrideMediaElement), new PropertyMetadata(VideoState.Pause, VideoStateChanged));

        public OverrideMediaElement()
        {
            MediaOpened += OverrideMediaElement_MediaOpened;
            MediaEnded += OverrideMediaElement_MediaEnded; 
            timer.Interval = TimeSpan.FromMilliseconds(30);
            timer.Tick += Timer_Tick;
            // Unloading stops the media (UnloadedBehavior below), so the timer stops with it and
            // no longer keeps the element alive.
            Unloaded += (s, e) => timer.Stop();

            ////此处将MediaElement的加载行为设置为Manual，卸载行为设置为Stop
            LoadedBehavior = MediaState.Manual;
            // MediaElement only accepts Play, Pause and Stop calls when LoadedBehavior is Manual,
            // which the VideoState callback depends on. Stop on unload pairs with the timer stop
            // above.
            UnloadedBehavior = MediaState.Stop;

        }

        private void OverrideMediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Stop rewinds to the start and Play restarts, so the video loops. The timer keeps
            // running and CurrentTime follows the new position.
            Stop();
            Play();
        }

        private void OverrideMediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            // When the duration is unknown, TotalTime stays zero and TotalTickFrequency is not
            // set. With a 120 s video, 120000 ms / 100 gives 1200 ms per tick, so the slider has
            // 100 ticks.
            if (NaturalDuration.HasTimeSpan)
            {
                TotalTime = NaturalDuration.TimeSpan;
                ////设置进度条的刻度数
                TotalTickFrequency = TotalTime.TotalMilliseconds / 100d;
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (IsFirstPlay)
            {
                // CurrentTimeSetter may have been set before playback began, so it is applied here
                // on the first tick.
                Position = CurrentTimeSetter;
                IsFirstPlay = false;
            }
            if (NaturalDuration.HasTimeSpan)
            {
                // Positions at or past the end are not copied, so CurrentTime never shows the full
                // duration.
                if (Position < NaturalDuration.TimeSpan)
                    CurrentTime = Position;
            }
        }

        public void OnPropertyChanged([CallerMemberName]string name = null)
        {
            // CallerMemberName fills name with the calling member's name when none is passed; a
            // null name raises nothing.
            if(name != null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        //// 进度条每个刻度代表的毫秒数
        public double TotalTickFrequency
        {
            get => (double)GetValue(TotalTickFrequencyProperty);
            set => SetValue(TotalTickFrequencyProperty, value);
        }

        ////播发速度
        public double VideoSpeedRatio
        {
            get => (double)GetValue(VideoSpeedRatioProperty);
            set => SetValue(VideoSpeedRatioProperty, value);
        }
        //// 视频的总时长
        public TimeSpan TotalTime
        {
            get => (TimeSpan)GetValue(TotalTimeProperty);
            set => SetValue(TotalTimeProperty, value);
        }
        // 视频的当前时间（返回给ViewModel）
        public TimeSpan CurrentTime
        {
            get => (TimeSpan)GetValue(CurrentTimeProperty);
            set => SetValue(CurrentTimeProperty, value);
        }
        // 用于设置视频当前的播放时刻（把时刻从ViewModel传递给View）
        public TimeSpan CurrentTimeSetter
        {
            get => (TimeSpan)GetValue(CurrentTimeSetterProperty);
            set => SetValue(CurrentTimeSetterProperty, value);
        }
        // 是否允许拖放时进行预览
        public bool ToScrubbingEnabled
        {
            get => (bool)GetValue(ToScrubbingEnabledProperty);
            set => SetValue(ToScrubbingEnabledProperty, value);
        }
        //// 视频的当前状态
        public VideoState VideoState
        {
            get => (VideoState)GetValue(VideoStateProperty);
            set => SetValue(VideoStateProperty, value);
        }



        private static void VideoStateChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            var sender = (OverrideMediaElement)dependencyObject;
            switch ((VideoState)eventArgs.NewValue)
            {
                case VideoState.Play:
                    sender.Play();
                    sender.timer.Start();
                    break;
                case VideoState.Pause:
                    sender.Pause();
                    sender.timer.Stop();
                    break;
                case VideoState.Stop:
                    sender.Stop();
                    // The timer stops on the next line, so the position Stop leaves is reported
                    // here; otherwise CurrentTime would keep its last ticked value.
                    sender.CurrentTime = sender.Position;
                    sender.timer.Stop();
                    break;
            }
        }
    }
}
