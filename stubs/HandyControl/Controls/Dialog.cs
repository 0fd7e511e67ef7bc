// Stand-in for HandyControl: a dialog that shows its content in a modal window owned by the window
// whose element carries the matching Dialog.Token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HandyControl.Controls
{
    public class Dialog : ContentControl
    {
        private static readonly Dictionary<string, FrameworkElement> Containers = new Dictionary<string, FrameworkElement>();

        public static readonly DependencyProperty TokenProperty = DependencyProperty.RegisterAttached(
            "Token", typeof(string), typeof(Dialog), new PropertyMetadata(null, OnTokenChanged));

        private Window host;
        private bool shown;
        private bool closed;

        internal event EventHandler Closed;

        public static void SetToken(DependencyObject element, string value) => element.SetValue(TokenProperty, value);

        public static string GetToken(DependencyObject element) => (string)element.GetValue(TokenProperty);

        private static void OnTokenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is string oldToken)
            {
                Containers.Remove(oldToken);
            }
            if (e.NewValue is string token && d is FrameworkElement element)
            {
                Containers[token] = element;
            }
        }

        public static Dialog Show<T>(string token = "") where T : new() => Show(new T(), token);

        /// <summary>
        /// Shows content over the window of the element registered under token; with no such
        /// element, over the active window or the main window. The window opens once the caller's
        /// current work is done, so Initialize and GetResultAsync run first.
        /// </summary>
        public static Dialog Show(object content, string token = "")
        {
            var dialog = new Dialog { Content = content };
            Containers.TryGetValue(token ?? string.Empty, out var element);
            var owner = (element != null ? Window.GetWindow(element) : null)
                ?? Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
                ?? Application.Current?.MainWindow;
            dialog.host = new Window
            {
                Content = dialog,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = owner != null && owner.IsLoaded ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
            };
            if (owner != null && owner.IsLoaded)
            {
                dialog.host.Owner = owner;
            }
            dialog.host.Closed += (s, e) => dialog.OnClosed();
            dialog.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!dialog.closed)
                {
                    dialog.shown = true;
                    dialog.host.ShowDialog();
                }
            }));
            return dialog;
        }

        public void Close()
        {
            if (shown)
            {
                host.Close();
            }
            else
            {
                OnClosed();
            }
        }

        private void OnClosed()
        {
            if (!closed)
            {
                closed = true;
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
