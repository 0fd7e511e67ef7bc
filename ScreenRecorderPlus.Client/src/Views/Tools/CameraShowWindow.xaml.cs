/*
 * Shows a live camera preview in a window sized to the camera's frame size for the given screen.
 * The constructor creates a CameraSourceProvider for the moniker and subscribes to its frame
 * callback. Each frame arrives as a System.Drawing.Bitmap and is turned into a WPF BitmapImage for
 * imgCamera. Closing the window disposes the provider on a background task.
 */
using ScreenRecorderPlus.Core.Record.Video.VideoSourceProvider;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// CameraShowWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CameraShowWindow : Window
    {
        private string MonikerString { get; set; }
        public CameraSourceProvider CameraSource { get; set; }

        public CameraShowWindow(System.Windows.Forms.Screen thisScreen,string monikerString)
        {
            this.InitializeComponent();

            this.MonikerString = monikerString;

            this.CameraSource = new CameraSourceProvider(monikerString);
            this.CameraSource.CamereFrameCallBack += this.CamereFrameCallBack;

            //获取视频流大小
            System.Drawing.Size cameraSize = this.CameraSource.GetCametaSize(thisScreen);
            this.imgCamera.Width = cameraSize.Width;
            this.imgCamera.Height = cameraSize.Height;

            //defines the position
            this.Width = cameraSize.Width;
            this.Height = cameraSize.Height;

            // Keeps 10 px from the right and bottom of the screen's working area: a 1920x1040 working
            // area at the origin and a 320x240 frame give Left 1590, Top 790.
            this.Left = thisScreen.WorkingArea.Right - this.Width - 10;
            this.Top = thisScreen.WorkingArea.Bottom - this.Height - 10;
        }

        /// <summary>
        /// Goes through Dispatcher.Invoke so the callback also works when raised off the UI thread,
        /// since imgCamera may only be touched on its own thread; Invoke blocks the caller until
        /// the frame is set.
        /// </summary>
        private void CamereFrameCallBack(System.Drawing.Bitmap obj)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                MemoryStream ms = new MemoryStream(); //初始化内存流
                obj.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp); //保存图片流

                //读取图片
                BitmapImage bitImg = new BitmapImage();
                bitImg.BeginInit();
                // GetBuffer hands back the stream's internal array, which can be longer than the
                // bitmap written; wrapping it in a second stream means closing ms below leaves the
                // image's own stream open.
                bitImg.StreamSource = new MemoryStream(ms.GetBuffer());
                bitImg.EndInit();

                this.imgCamera.Source = bitImg;

                ms.Close(); //关闭内存流
                ms.Dispose(); //释放内存流
            }));
        }

        /// <summary>
        /// Keeps the image filling the window after a resize, since the constructor sizes it only
        /// once.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.imgCamera.Width = this.ActualWidth;
            this.imgCamera.Height = this.ActualHeight;
        }
        private void MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                try
                {
                    // DragMove throws InvalidOperationException when the left button is no longer
                    // down, and the catch ignores that.
                    DragMove();
                }
                catch (Exception e1)
                {
                }
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            try
            {
                if (this.CameraSource != null)
                {
                    // Disposes on a thread-pool task so closing does not wait for the camera to
                    // stop; the surrounding catch covers starting the task only, not exceptions
                    // thrown inside Dispose.
                    Task.Factory.StartNew(() => {
                        this.CameraSource.Dispose();
                    });
                }
            }
            catch
            {
            }
        }
    }
}
