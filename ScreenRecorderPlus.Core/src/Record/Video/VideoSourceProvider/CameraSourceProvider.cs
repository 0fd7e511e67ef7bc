/*
 * Captures frames from a DirectShow camera and, while recording, encodes them into an MPEG-4 file.
 * The constructor opens the device at its first listed resolution and starts it at once, so frames
 * reach CamereFrameCallBack for preview before any file exists. Start opens the writer. From then
 * on, each frame is also written while the shared record status is Recording, stamped with the
 * time since BeginTime minus the paused span. Pause and Continue stop and restart the device, and
 * Stop waits for the device to halt before closing the writer.
 */
using AForge.Video;
using AForge.Video.DirectShow;
using AForge.Video.FFMPEG;
using ScreenRecorderPlus.Core.Classes;
using ScreenRecorderPlus.Core.Configs;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rectangle = System.Drawing.Rectangle;

namespace ScreenRecorderPlus.Core.Record.Video.VideoSourceProvider
{
    /// <summary>
    /// 摄像头视频源提供者
    /// </summary>
    public class CameraSourceProvider : IVideoSourceProvider
    {
        /// <summary>
        /// 本次录制的区域
        /// </summary>
        public Rectangle RecordRegion { get; set; }
        /// <summary>
        /// 视频源
        /// </summary>
        public IVideoSource VideoSource { get; set; }
        /// <summary>
        /// 视频写入器
        /// </summary>
        public VideoFileWriter VideoWriter { get; set; }
        /// <summary>
        /// Static, so every CameraSourceProvider shares this one lock object; it is taken only
        /// around opening the writer.
        /// </summary>
        private static readonly object writerLock = new object();
        public Action<Bitmap> CamereFrameCallBack { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="monikerString"> 设备名</param>
        public CameraSourceProvider(string monikerString)
        {
            VideoSource = new VideoCaptureDevice(monikerString);
            //设置默认分辨率
            if ((VideoSource as VideoCaptureDevice).VideoCapabilities.Count() > 0)
            {
                (VideoSource as VideoCaptureDevice).VideoResolution = (VideoSource as VideoCaptureDevice).VideoCapabilities[0];
            }
            // RecordRegion takes the full frame size of the chosen resolution, and Start uses it
            // as the video size; for example, 640x480 gives a 640 by 480 region at the origin.
            RecordRegion = new Rectangle(0, 0, (VideoSource as VideoCaptureDevice).VideoResolution.FrameSize.Width, (VideoSource as VideoCaptureDevice).VideoResolution.FrameSize.Height);
            //订阅事件
            VideoSource.NewFrame += NewFrameHandle;
            //启动设备
            VideoSource.Start();
        }
        /// <summary>
        ///处理视频帧
        /// </summary>
        private void NewFrameHandle(object sender, NewFrameEventArgs eventArgs)
        {
            //截取摄像头画面
            this.CamereFrameCallBack?.Invoke(eventArgs.Frame);
            // Writing is skipped while no writer exists (before Start, or after Dispose sets it to
            // null) and whenever the status is not Recording, but the callback above still gets
            // every frame.
            if (VideoWriter != null)
            {
                if (RecordingConfig.GetRecordStatus == RecordStatus.Recording)
                {
                    try
                    {
                        lock (eventArgs.Frame)
                        {
                            // For example, a BeginTime of 10:00:00, a current time of 10:00:05 and
                            // a ParseSpan of 2 seconds give a timestamp of 3 seconds.
                            var time = DateTime.Now - RecordingConfig.BeginTime - RecordingConfig.ParseSpan;
                            try
                            {
                                // A frame that fails to encode is dropped silently, and capture
                                // carries on with the next one.
                                VideoWriter.WriteVideoFrame(eventArgs.Frame, time);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// 开始
        /// </summary>
        public void Start()
        {
            // The file name ends in "Screen.mp4" and uses the camera's own frame rate and the bit
            // rate of the selected quality. The pause span and begin time are set before the
            // writer exists, so the camera's running frames are never stamped from an earlier
            // begin time and the first frame's timestamp starts near zero.
            RecordingConfig.ParseSpan = TimeSpan.Zero;
            RecordingConfig.BeginTime = DateTime.Now;
            VideoWriter = new VideoFileWriter();
            lock (writerLock)
            {
                VideoWriter.Open(
                Path.Combine(RecordingConfig.CurrentSavePath, RecordingConfig.CurrentFileName + "Screen.mp4"),
                this.RecordRegion.Width,
                this.RecordRegion.Height,
                (VideoSource as VideoCaptureDevice).VideoResolution.AverageFrameRate,
                VideoCodec.MPEG4,
                RecordingConfig.SelectedBitRate);
            }
        }
        /// <summary>
        /// 暂停
        /// </summary>
        public void Pause()
        {
            // SignalToStop asks the device to stop without waiting for its thread.
            VideoSource.SignalToStop();
        }
        /// <summary>
        /// 继续
        /// </summary>
        public void Continue()
        {
            // Restarts the same device; timestamps keep counting from BeginTime less ParseSpan.
            VideoSource.Start();
        }
        /// <summary>
        /// 结束
        /// </summary>
        public void Stop()
        {
            VideoSource.Stop();
            // WaitForStop ensures that no frame handler is still writing when the writer is
            // disposed next.
            VideoSource.WaitForStop();
            VideoWriter.Dispose();
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            //释放录屏资源
            VideoSource?.Stop();
            VideoWriter?.Dispose();
            // Nulling the writer makes any later frame skip the write branch in NewFrameHandle.
            VideoWriter = null;
        }
        /// <summary>
        /// 获取摄像头画面尺寸
        /// </summary>
        /// <returns></returns>
        public System.Drawing.Size GetCametaSize(Screen thisScreen)
        {
            // The target is a fifth of the screen's working area in each direction; for example,
            // 1920x1040 gives 384 by 208.
            double width = (thisScreen.WorkingArea.Width) * 0.2;
            double height = (thisScreen.WorkingArea.Height) * 0.2;
            // The side whose target is nearer the camera's own size is kept, and the other side
            // follows the camera's aspect ratio; with a 640x480 camera, 256 <= 272 keeps width
            // 384, and height becomes 480*384/640 = 288.
            if (Math.Abs(width - (VideoSource as VideoCaptureDevice).VideoResolution.FrameSize.Width) <= Math.Abs(height - (VideoSource as VideoCaptureDevice).VideoResolution.FrameSize.Height))
            {
                height = (VideoSource as VideoCaptureDevice).VideoResolution.FrameSize.Height * width / (VideoSource as VideoCaptureDevice).VideoResolution.FrameSize.Width;
            }
            else
            {
                width = (VideoSource as VideoCaptureDevice).VideoResolution.FrameSize.Width * height / (VideoSource as VideoCaptureDevice).VideoResolution.FrameSize.Height;
            }
            return new System.Drawing.Size((int)width, (int)height);
        }
    }
}
