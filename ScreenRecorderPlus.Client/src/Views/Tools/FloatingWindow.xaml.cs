/*
 * A small always-on-top tool window with two panels: a home panel to start recording, open the pen
 * or bring back the main window, and a recording panel to stop, pause, resume or open the pen.
 * Hovering a panel widens the window and pulls it left so it stays on screen. Leaving collapses
 * it, either to a narrow strip docked at the right edge or to its button size, and saves Left and
 * Top to the settings. Those saved values become the start position in the constructor. The
 * isMouseDown flag links the drag handler to both leave handlers, and each button forwards to the
 * main window's MainWindowViewModel with the same source label.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using ScreenRecorderPlus.Client.Classes;
using ScreenRecorderPlus.Client.ViewModels;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.Core.Utils;
using GoogleAnalysis.Shared;
using System.Linq;
using SystemInformation = System.Windows.Forms.SystemInformation;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// FloatingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FloatingWindow : Window
    {
        /// <summary>
        /// Win32 extended-style index and the tool-window bit, which keeps the window off the
        /// taskbar and out of Alt+Tab.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOOLWINDOW = 0x80;

        public FloatingWindow()
        {
            this.InitializeComponent();
            BdControls.MouseMove += new System.Windows.Input.MouseEventHandler(this.OnMouseMove);
            BdControls.MouseLeave += new System.Windows.Input.MouseEventHandler(this.OnMouseLeave);
            BdHomePage.MouseMove += new System.Windows.Input.MouseEventHandler(this.BdHomePage_MouseMove);
            BdHomePage.MouseLeave += new System.Windows.Input.MouseEventHandler(this.BdHomePage_MouseLeave);
            this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnMouseLeftButtonDown);
            this.Loaded += FloatingWindow_Loaded;
            // With no saved position, the right edge is placed 10 physical pixels from the virtual
            // screen's edge, converted back to DIPs by dividing by the DPI ratio; e.g. width 1920,
            // ratio 1.5, Width 76 gives (1920 − 114 − 10) / 1.5 ≈ 1197.3.
            Left = string.IsNullOrWhiteSpace(SettingConfigSingletonProvider.GetInstance.FloatingWindowLeft) ?
                (SystemInformation.VirtualScreen.Width - Core.Utils.Utils.DpiRatio() * Width - 10) / Core.Utils.Utils.DpiRatio()
                : Convert.ToDouble(SettingConfigSingletonProvider.GetInstance.FloatingWindowLeft);
            // The default Top sits 200 physical pixels above the bottom of the virtual screen,
            // also divided by the DPI ratio to get DIPs.
            Top = string.IsNullOrWhiteSpace(SettingConfigSingletonProvider.GetInstance.FloatingWindowTop) ?
                (SystemInformation.VirtualScreen.Height - Core.Utils.Utils.DpiRatio() * 200) / Core.Utils.Utils.DpiRatio()
                : Convert.ToDouble(SettingConfigSingletonProvider.GetInstance.FloatingWindowTop);
            Topmost = true;
        }
        /// <summary>
        /// isMouseDown
        /// </summary>
        private bool isMouseDown { get; set; }

        /// <summary>
        /// 鼠标离开首页浮窗区域
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BdHomePage_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            //点击拖拽，消除鼠标移出窗口另起效果
            if (isMouseDown)
            {
                // A drag raises a leave event; swallow that one so the panel does not collapse
                // or save mid-drag.
                isMouseDown = false;
                return;
            }
            //隐藏首页控件
            bdHomeControl.Visibility = Visibility.Hidden;
            //判断是在左边还是右边隐藏
            if ((this.Left + this.ActualWidth) * Core.Utils.Utils.DpiRatio() + 1 >= SystemInformation.VirtualScreen.Width)
            {
                //右侧隐藏
                while (Left * Core.Utils.Utils.DpiRatio() <= SystemInformation.VirtualScreen.Width - 30)
                {
                    // The right edge is within 1 physical pixel of the screen edge, so the window
                    // is treated as docked right and is nudged one DIP at a time until its left
                    // edge lies within the last 30 physical pixels.
                    Left = Left + 1;
                }
                // Shrinking to 30 leaves only a thin strip on screen that the mouse can hover to
                // expand it again.
                this.Width = 30;
            }
            else
            {
                //左侧隐藏
                this.Width = 76;
            }
            //保存当前位置
            SettingConfigSingletonProvider.GetInstance.FloatingWindowLeft = Left.ToString();
            // The position is saved only on a real leave, so the next start restores where the
            // user left the window.
            SettingConfigSingletonProvider.GetInstance.FloatingWindowTop = Top.ToString();
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        /// <summary>
        /// 鼠标放到首页控件上
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BdHomePage_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            bdHomeControl.Visibility = Visibility.Visible;
            // Widening to 322 makes room for the home controls; the loop below then keeps the
            // wider window on screen.
            this.Width = 322;
            //判断画面边界
            while (Left * Core.Utils.Utils.DpiRatio() > SystemInformation.VirtualScreen.Width - this.ActualWidth * Core.Utils.Utils.DpiRatio() + 10)
            {
                // Moves left while the left edge, in physical pixels, is past screen width minus
                // window width plus 10; e.g. width 1920, ratio 1, ActualWidth 322 stops at Left
                // 1608, so up to 10 pixels may hang past the edge.
                Left = Left - 1;
            }
        }

        /// <summary>
        /// 在录屏首页，显示
        /// </summary>
        public void ShowHomePage()
        {
            //清空录制时间
            lbRecordTime.Content = "";
            //调整窗口大小
            BdHomePage.Visibility = Visibility.Visible;
            // Only one panel is visible at a time; the home panel's collapsed size is 76 by 76.
            BdControls.Visibility = Visibility.Hidden;
            this.Width = 76;
            this.Height = 76;
            //显示
            Show();
        }

        /// <summary>
        /// 在录屏时，显示
        /// </summary>
        public void ShowControl()
        {
            //清空录制时间
            lbRecordTime.Content = "";
            //调整窗口大小
            BdHomePage.Visibility = Visibility.Hidden;
            // The recording panel opens at 334 wide, the same height as the home panel.
            BdControls.Visibility = Visibility.Visible;
            this.Width = 334;
            this.Height = 76;
            //显示
            Show();
        }

        /// <summary>
        /// Runs after the window handle exists, which is what the style change needs.
        /// </summary>
        private void FloatingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //设置工具窗口样式
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            // Read-modify-write, so the tool-window bit is added without clearing the other
            // extended styles.
            var styleProperty = (int)User32.GetWindowLong(hwnd, GWL_EXSTYLE);
            styleProperty |= WS_EX_TOOLWINDOW;
            User32.SetWindowLong(hwnd, GWL_EXSTYLE, (IntPtr)styleProperty);
            //延迟3s隐藏到屏幕右侧
            Task task = new Task(() =>
            {
                // The wait runs on a pool thread, so the UI stays responsive; the docking itself
                // is marshalled back through Dispatcher.Invoke because it touches window
                // properties.
                Thread.Sleep(3000);
                Dispatcher.Invoke(new Action(() =>
                {
                    // The margin is 11 rather than 1, so the default position (10 pixels from the
                    // edge) also auto-docks; this path neither saves the position nor checks
                    // isMouseDown.
                    if ((this.Left + this.ActualWidth) * Core.Utils.Utils.DpiRatio() + 11 >= SystemInformation.VirtualScreen.Width)
                    {
                        //右侧隐藏
                        while (Left * Core.Utils.Utils.DpiRatio() <= SystemInformation.VirtualScreen.Width - 30)
                        {
                            Left = Left + 1;
                        }
                        this.Width = 30;
                    }
                }));
            });
            // The task is started without being awaited, so the constructor and Loaded return at
            // once.
            task.Start();
        }

        /// <summary>
        /// Recording-panel counterpart of BdHomePage_MouseMove; it shows bdControl and keeps the
        /// window on screen with the same bound.
        /// </summary>
        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            bdControl.Visibility = Visibility.Visible;
            this.Width = 322;
            //判断画面边界
            while (Left * Core.Utils.Utils.DpiRatio() > SystemInformation.VirtualScreen.Width - this.ActualWidth * Core.Utils.Utils.DpiRatio() + 10)
            {
                Left = Left - 1;
            }
        }

        /// <summary>
        /// Recording-panel counterpart of BdHomePage_MouseLeave, with the same drag guard, docking
        /// rule and position save.
        /// </summary>
        private void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            //点击拖拽，消除鼠标移出窗口另起效果
            if (isMouseDown)
            {
                isMouseDown = false;
                return;
            }
            //隐藏控件
            bdControl.Visibility = Visibility.Hidden;
            //判断是在左边还是右边隐藏
            if ((this.Left + this.ActualWidth) * Core.Utils.Utils.DpiRatio() + 1 >= SystemInformation.VirtualScreen.Width)
            {
                //右侧隐藏
                while (Left * Core.Utils.Utils.DpiRatio() <= SystemInformation.VirtualScreen.Width - 30)
                {
                    Left = Left + 1;
                }
                this.Width = 30;
            }
            else
            {
                //左侧隐藏
                this.Width = 76;
            }

            //保存当前位置
            SettingConfigSingletonProvider.GetInstance.FloatingWindowLeft = Left.ToString();
            SettingConfigSingletonProvider.GetInstance.FloatingWindowTop = Top.ToString();
            SettingConfigSingletonProvider.GetInstance.SaveConfig();
        }

        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Set before DragMove, which blocks until the button is released, so the leave
                // event raised during the drag is ignored.
                isMouseDown = true;
                // DragMove throws when the left button is no longer down; the empty catch keeps
                // that from escaping the handler.
                this.DragMove();
            }
            catch (Exception)
            { }
            // Cleared once the button is up, so after a click without a drag the next real leave
            // still hides the controls and saves the position.
            isMouseDown = false;
        }

        /// <summary>
        /// Stop, pause, continue and start all go to the view model behind the main window and pass
        /// the same source label.
        /// </summary>
        private void imgStop_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (ViewSingletonProvider.GetInstance.Main.DataContext as MainWindowViewModel).DoStopRecord("悬浮窗");
        }

        private void imgPause_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Pause and continue swap places, so exactly one of the two images shows the action
            // available next.
            imgPause.Visibility = Visibility.Hidden;
            imgContinue.Visibility = Visibility.Visible;
            (ViewSingletonProvider.GetInstance.Main.DataContext as MainWindowViewModel).DoPauseRecord("悬浮窗");
        }

        private void imgContinue_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            imgPause.Visibility = Visibility.Visible;
            imgContinue.Visibility = Visibility.Hidden;
            (ViewSingletonProvider.GetInstance.Main.DataContext as MainWindowViewModel).DoContinueRecord("悬浮窗");
        }

        private void imgPen_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        { 
            // The analytics event is sent on every click, even when a drawing board is already
            // open.
            AnalysisServices.SendNewDataBuriedPoint($"录屏-悬浮窗页面-画笔");
            //打开画笔窗口
            if (!Application.Current.Windows.OfType<DrawingBoard>().Any())
            {
                // A board is created only when none is open in the application; the new one is
                // stored in the singleton so Window_Closing can close it.
                ViewSingletonProvider.GetInstance.DrawingBoard = new DrawingBoard();
                ViewSingletonProvider.GetInstance.DrawingBoard.ShowInTaskbar = false;
                ViewSingletonProvider.GetInstance.DrawingBoard.Topmost = true;
                ViewSingletonProvider.GetInstance.DrawingBoard.Show();
            }
        }

        private void imgPenPressed_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Makes the normal pen image visible again over the pressed one.
            imgPen.Visibility = Visibility.Visible;
        }

        private void imgHome_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            AnalysisServices.SendNewDataBuriedPoint($"录屏-悬浮窗页面-主页");
            try
            {
                //操作主页面
                ViewSingletonProvider.GetInstance.Main.Show();
                IntPtr hwnd = new WindowInteropHelper(ViewSingletonProvider.GetInstance.Main).Handle;
                // Win32 show command 1 restores a minimized main window before SetForegroundWindow
                // brings it to the front; any failure is swallowed.
                User32.ShowWindowAsync(hwnd, 1);
                User32.SetForegroundWindow(hwnd);
            }
            catch (Exception)
            { }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing the floating window also closes the drawing board opened from it, if one was
            // ever stored.
            if (ViewSingletonProvider.GetInstance.DrawingBoard != null)
            {
                ViewSingletonProvider.GetInstance.DrawingBoard.Close();
            }
        }

        private void imgStart_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (ViewSingletonProvider.GetInstance.Main.DataContext as MainWindowViewModel).DoStartRecord("悬浮窗");
        }
    }
}
