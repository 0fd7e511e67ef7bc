// Stand-in for HandyControl: a window that shows one element, placed relative to another element.
using System.Windows;

namespace HandyControl.Controls
{
    public class PopupWindow : Window
    {
        public PopupWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.Manual;
        }

        public FrameworkElement PopupElement
        {
            get => Content as FrameworkElement;
            set => Content = value;
        }

        /// <summary>
        /// Shows modally over element's window; Left and Top count from element's top left corner.
        /// </summary>
        public bool? ShowDialog(FrameworkElement element)
        {
            Owner = GetWindow(element);
            var source = PresentationSource.FromVisual(element);
            if (source != null)
            {
                var origin = source.CompositionTarget.TransformFromDevice.Transform(element.PointToScreen(new Point(0, 0)));
                Left += origin.X;
                Top += origin.Y;
            }
            return ShowDialog();
        }
    }
}
