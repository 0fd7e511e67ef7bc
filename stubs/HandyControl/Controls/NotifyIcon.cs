// Stand-in for HandyControl: a tray icon (the WinForms one) placed in XAML. Left click raises
// Click, double click MouseDoubleClick, right click opens its ContextMenu.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace HandyControl.Controls
{
    public class NotifyIcon : FrameworkElement, IDisposable
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(NotifyIcon), new PropertyMetadata(null, (d, e) => ((NotifyIcon)d).Update()));

        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            nameof(Click), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NotifyIcon));

        public static readonly RoutedEvent MouseDoubleClickEvent = EventManager.RegisterRoutedEvent(
            nameof(MouseDoubleClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NotifyIcon));

        private Forms.NotifyIcon icon;
        private bool disposed;

        public NotifyIcon()
        {
            Loaded += (s, e) => Update();
            Dispatcher.ShutdownStarted += (s, e) => Dispose();
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public event RoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }

        public event RoutedEventHandler MouseDoubleClick
        {
            add => AddHandler(MouseDoubleClickEvent, value);
            remove => RemoveHandler(MouseDoubleClickEvent, value);
        }

        public void Dispose()
        {
            disposed = true;
            icon?.Dispose();
            icon = null;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty)
            {
                Update();
            }
        }

        private void Update()
        {
            if (disposed || !IsLoaded)
            {
                return;
            }
            if (icon == null)
            {
                icon = new Forms.NotifyIcon
                {
                    Icon = Environment.ProcessPath != null
                        ? System.Drawing.Icon.ExtractAssociatedIcon(Environment.ProcessPath)
                        : System.Drawing.SystemIcons.Application,
                };
                icon.MouseClick += OnMouseClick;
                icon.MouseDoubleClick += (s, e) => RaiseEvent(new RoutedEventArgs(MouseDoubleClickEvent, this));
            }
            icon.Text = Text ?? string.Empty;
            icon.Visible = Visibility == Visibility.Visible;
        }

        private void OnMouseClick(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button == Forms.MouseButtons.Left)
            {
                RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            }
            else if (e.Button == Forms.MouseButtons.Right && ContextMenu != null)
            {
                ContextMenu.Placement = PlacementMode.MousePoint;
                ContextMenu.IsOpen = true;
                // The menu closes on a click elsewhere only while its window is in the foreground.
                if (PresentationSource.FromVisual(ContextMenu) is HwndSource source)
                {
                    SetForegroundWindow(source.Handle);
                }
            }
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
