/*
 * This window's code-behind passes WPF load and click events to the commands of its view model, a
 * TorlaVexVIPWindowViewModel set as DataContext. Closing through the close handler sets a polling
 * count, reports a custom event and calls Window.Close, which raises Window_Closing. That handler
 * cancels the view model's task and resets a time span. It then either shows a retention dialog
 * for the product whose buyCount is 13, or stops and clears both dispatcher timers.
 */
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.ViewModels.TorlaVex;
using ScreenRecorderPlus.EasyPay.Views.ViewModels;
using ScreenRecorderPlus.EasyPay.Views.ViewModels.TorlaVex;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ScreenRecorderPlus.EasyPay.Views.TorlaVex
{
    /// <summary>
    /// TorlaVexVIPWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TorlaVexVIPWindow : Window
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public TorlaVexVIPWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as TorlaVexVIPWindowViewModel)?.LoadedCommand.Execute(null);
        }

        /// <summary>
        /// Each product item runs its own LoadedCommand from its item view model when it loads,
        /// separate from the window-level LoadedCommand.
        /// </summary>
        private void Item_Loaded(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as TorlaVexVipProductItemViewModel)?.LoadedCommand.Execute(null);
        }

        /// <summary>
        /// A plan the user clicked gets its payment code.
        /// </summary>
        private void Products_MouseUp(object sender, MouseButtonEventArgs e)
        {
            (DataContext as TorlaVexVIPWindowViewModel)?.PaymentItemChanged.Execute(null);
        }

        /// <summary>
        /// 点击关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close(object sender, MouseButtonEventArgs e)
        {
            try
            {
                EasyPayHelper.PollingTimes = 10;
                EasyPayHelper.SendCustomDataDelegate?.Invoke("VIP关闭", "Vip窗口");
                // The parameterless overload is Window.Close, not this handler, so it raises
                // Closing and runs Window_Closing.
                Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 窗口closing事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var dataContext = DataContext as TorlaVexVIPWindowViewModel;
            try
            {
                dataContext.CancelTask();
                EasyPayHelper.SetNewTimeSpan();
                // Only when no product has buyCount 13 are the timers stopped and cleared below.
                var model = dataContext.VipProducts.FirstOrDefault(p => p.ThisProduct.buyCount == 13);
                if (model != null)
                {
                    // The dialog needs both conditions: a VIP user, or a TimeRemaining of zero,
                    // skips it.
                    if (!EasyPayHelper.IsVip && PaymentConfig.TimeRemaining > TimeSpan.FromSeconds(0))
                    {
                        var retentionWindow = new RetentionWindow(model)
                        {
                            Owner = this
                        };
                        // ShowDialog blocks, so the VIP window finishes closing only after the
                        // retention window is dismissed.
                        retentionWindow.ShowDialog();
                    }
                }
                else
                {
                    dataContext.dispatcherTimer?.Stop();
                    dataContext.dispatcherTimer1?.Stop();
                    dataContext.dispatcherTimer = null;
                    dataContext.dispatcherTimer1 = null;
                }
            }
            catch (Exception)
            {
                // The catch repeats the cleanup so the timers are still stopped and released if a
                // step above threw.
                dataContext.CancelTask();
                EasyPayHelper.SetNewTimeSpan();

                dataContext.dispatcherTimer?.Stop();
                dataContext.dispatcherTimer1?.Stop();
                dataContext.dispatcherTimer = null;
                dataContext.dispatcherTimer1 = null;
            }
        }
    }
}
