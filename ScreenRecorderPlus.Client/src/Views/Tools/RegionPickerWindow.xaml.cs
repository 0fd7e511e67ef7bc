/*
 * A frame window the user drags and resizes to choose a recording region. GetRectangle reports the
 * area inside its 4-unit border, and StartRecordRegion and EndRecordRegion hide and show the hint
 * while recording. On load it takes the tool-window style, and every move clamps it back within
 * the virtual screen.
 */
using ScreenRecorderPlus.Core.Utils;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// RegionPickerWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RegionPickerWindow : Window
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOOLWINDOW = 0x80;

        public RegionPickerWindow()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// 获得窗口的数据
        /// </summary>
        public Rectangle GetRectangle()
        {
            // The border is excluded on every side; e.g. Left 100, Top 50, Width 808, Height 608
            // gives X 104, Y 54, 800 by 600. The values are truncated window units with no DPI
            // conversion.
            return new Rectangle
            {
                X = (int)this.Left + 4,
                Y = (int)this.Top + 4,
                Width = (int)this.Width - 8,
                Height = (int)this.Height - 8
            };
        }

        /// <summary>
        /// 开始录制区域
        /// </summary>
        public void StartRecordRegion()
        {
            this.spHint.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 结束录制区域
        /// </summary>
        public void EndRecordRegion()
        {
            this.spHint.Visibility = Visibility.Visible;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a press of the left button while it is still down triggers the toggle; the
            // current mode is saved first so it can be restored.
            if (e.ChangedButton == MouseButton.Left && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                //窗口大小调整解决方法(获取鼠标位于窗口大小调整区域,鼠标单击)
                ResizeMode resizeMode = ResizeMode;
                // ResizeMode is switched to NoResize and then put back, each time followed by a
                // layout pass.
                if (ResizeMode != ResizeMode.NoResize) ResizeMode = ResizeMode.NoResize;
                UpdateLayout();
                if (ResizeMode != resizeMode) ResizeMode = resizeMode;
                UpdateLayout();
            }
            // Focus is taken on every mouse down, whichever button was pressed.
            Focus();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //设置工具窗口样式
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            // The window is kept off the taskbar and out of Alt+Tab, and its other extended styles
            // are preserved.
            var styleProperty = (int)User32.GetWindowLong(hwnd, GWL_EXSTYLE);
            styleProperty |= WS_EX_TOOLWINDOW;
            User32.SetWindowLong(hwnd, GWL_EXSTYLE, (IntPtr)styleProperty);
        }

        /// <summary>
        /// 拖拽窗口
        /// </summary>
        private void Drag_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Any exception from DragMove, such as the button already being released, is
                // ignored.
                this.DragMove();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// 窗体移动确保在屏幕内
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // The left and top edges are clamped first, then the right and bottom; a window larger
            // than the screen therefore ends with a negative Left or Top.
            if (this.Left < 0) { this.Left = 0; }
            if (this.Top < 0) { this.Top = 0; }
            if (this.Left + this.Width > System.Windows.Forms.SystemInformation.VirtualScreen.Width)
            {
                // e.g. screen width 1920, Width 400, Left 1700: the right edge at 2100 is past
                // 1920, so Left becomes 1520.
                this.Left = System.Windows.Forms.SystemInformation.VirtualScreen.Width - this.Width;
            }
            if (this.Top + this.Height > System.Windows.Forms.SystemInformation.VirtualScreen.Height)
            {
                this.Top = System.Windows.Forms.SystemInformation.VirtualScreen.Height - this.Height;
            }
            Focus();
        }
    }
}
