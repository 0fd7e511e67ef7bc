/*
 * A progress bar driven by FFmpegUtil's static progress events. Each handler divides the elapsed
 * encoded time by RecordingConfig.RecordTime, scales the result and marshals the update onto the
 * UI thread through Dispatcher.Invoke. GIF output listens to one event, while video listens to one
 * or two, depending on the frame rate.
 */
using System;
using System.Windows;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.Core.Utils;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// ProgressWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public ProgressWindow()
        {
            this.InitializeComponent();
            if (RecordingConfig.CurrentExtension == "gif")
            {
                Action<TimeSpan> onConvert2GifProgress = (e) =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // The GIF branch leaves pb.Maximum at its markup value and scales by 200;
                        // e.g. 15 s converted of a 30 s recording gives 100.
                        pb.Value = Math.Round(e.TotalSeconds / RecordingConfig.RecordTime.TotalSeconds * 200, 2);
                    }));
                };
                FFmpegUtil.Convert2GifProgress += onConvert2GifProgress;
                // The events are static: each closed window stops listening, so it is not kept alive.
                Closed += (s, a) => FFmpegUtil.Convert2GifProgress -= onConvert2GifProgress;
            }
            else
            {
                pb.Maximum = 100;
                // Above 30 fps the video goes through two passes, so the range doubles to 0–200,
                // and each pass fills half of it.
                if (RecordingConfig.SelectedFPS > 30)
                {
                    //第一帧处理进度(0-100)
                    pb.Maximum = 200;
                    Action<TimeSpan> onInitResolutionProgress = (e) =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            // The first pass fills 0–100; e.g. 5 s processed of 20 s gives 25.
                            pb.Value = Math.Round(e.TotalSeconds / RecordingConfig.RecordTime.TotalSeconds * 100, 2);
                        }));
                    };
                    FFmpegUtil.InitResolutionProgress += onInitResolutionProgress;
                    Closed += (s, a) => FFmpegUtil.InitResolutionProgress -= onInitResolutionProgress;
                }
                //合成mp4进度(0-100或者100-200)
                Action<TimeSpan> onCompoundProgress = (e) =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // The compound pass is offset by 100 when the first pass ran; e.g. 60 fps
                        // with 10 s of a 20 s recording gives 100 + 50 = 150 of 200, while 30 fps
                        // gives 50 of 100.
                        pb.Value = Math.Round((RecordingConfig.SelectedFPS > 30 ? 100 : 0) + e.TotalSeconds / RecordingConfig.RecordTime.TotalSeconds * 100, 2);
                    }));
                };
                FFmpegUtil.CompoundProgress += onCompoundProgress;
                Closed += (s, a) => FFmpegUtil.CompoundProgress -= onCompoundProgress;
            }
        }
    }
}
