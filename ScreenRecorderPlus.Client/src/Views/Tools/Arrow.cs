/*
 * Draws an arrow for the drawing tools: six double dependency properties feed DefiningGeometry,
 * which WPF reads to stroke the shape. Setting any of them invalidates measure and render, so the
 * geometry is rebuilt from the current values on the next layout and render pass.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// A line from (X1,Y1) to (X2,Y2) with an open arrow head at the end point.
    /// </summary>
    public class Arrow : Shape
    {
        public static readonly DependencyProperty X1Property = Register(nameof(X1));
        public static readonly DependencyProperty Y1Property = Register(nameof(Y1));
        public static readonly DependencyProperty X2Property = Register(nameof(X2));
        public static readonly DependencyProperty Y2Property = Register(nameof(Y2));
        public static readonly DependencyProperty HeadWidthProperty = Register(nameof(HeadWidth));
        public static readonly DependencyProperty HeadHeightProperty = Register(nameof(HeadHeight));

        /// <summary>
        /// All six share a default of 0.0, so an arrow whose head sizes are never set draws its
        /// head as a single point at the end.
        /// </summary>
        private static DependencyProperty Register(string name)
        {
            return DependencyProperty.Register(name, typeof(double), typeof(Arrow),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));
        }

        public double X1 { get => (double)GetValue(X1Property); set => SetValue(X1Property, value); }
        public double Y1 { get => (double)GetValue(Y1Property); set => SetValue(Y1Property, value); }
        public double X2 { get => (double)GetValue(X2Property); set => SetValue(X2Property, value); }
        public double Y2 { get => (double)GetValue(Y2Property); set => SetValue(Y2Property, value); }
        public double HeadWidth { get => (double)GetValue(HeadWidthProperty); set => SetValue(HeadWidthProperty, value); }
        public double HeadHeight { get => (double)GetValue(HeadHeightProperty); set => SetValue(HeadHeightProperty, value); }

        protected override Geometry DefiningGeometry
        {
            get
            {
                var start = new Point(X1, Y1);
                var end = new Point(X2, Y2);
                var geometry = new StreamGeometry();
                using (var context = geometry.Open())
                {
                    // Both figures are open and unfilled, so only the Stroke shows: first the
                    // shaft, then a V whose tip is the end point.
                    context.BeginFigure(start, false, false);
                    context.LineTo(end, true, true);
                    // theta points from the end back toward the start, so HeadWidth runs back
                    // along the shaft and HeadHeight out to each side. For (0,0) to (10,0) with
                    // HeadWidth 4 and HeadHeight 2, theta is π and the barbs land at (6,-2) and
                    // (6,2).
                    double theta = Math.Atan2(Y1 - Y2, X1 - X2);
                    double sint = Math.Sin(theta), cost = Math.Cos(theta);
                    var head1 = new Point(X2 + (HeadWidth * cost - HeadHeight * sint), Y2 + (HeadWidth * sint + HeadHeight * cost));
                    var head2 = new Point(X2 + (HeadWidth * cost + HeadHeight * sint), Y2 - (HeadHeight * cost - HeadWidth * sint));
                    context.BeginFigure(head1, false, false);
                    context.LineTo(end, true, true);
                    context.LineTo(head2, true, true);
                }
                geometry.Freeze();
                return geometry;
            }
        }
    }
}
