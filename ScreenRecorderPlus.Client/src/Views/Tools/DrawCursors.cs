using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// Cursors drawn at run time for the drawing board.
    /// </summary>
    public static class DrawCursors
    {
        /// <summary>
        /// A round cursor of the given diameter, filled with the brush and outlined in black, with
        /// its hot spot at (hotX, hotY).
        /// </summary>
        public static Cursor CreateBmpCursor(int hotX, int hotY, int size, Brush fill)
        {
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                dc.DrawEllipse(fill, new Pen(Brushes.Black, 1), new Point(size / 2.0, size / 2.0), size / 2.0 - 0.5, size / 2.0 - 0.5);
            }
            var bitmap = new RenderTargetBitmap(size, size, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var png = new MemoryStream())
            {
                encoder.Save(png);
                byte[] image = png.ToArray();
                // A .cur file is an .ico file of type 2 whose entry holds the hot spot; the image
                // may be a PNG.
                using (var cur = new MemoryStream())
                using (var writer = new BinaryWriter(cur))
                {
                    writer.Write((short)0);
                    writer.Write((short)2);
                    writer.Write((short)1);
                    writer.Write((byte)size);
                    writer.Write((byte)size);
                    writer.Write((byte)0);
                    writer.Write((byte)0);
                    writer.Write((short)hotX);
                    writer.Write((short)hotY);
                    writer.Write(image.Length);
                    writer.Write(22);
                    writer.Write(image);
                    writer.Flush();
                    cur.Position = 0;
                    return new Cursor(cur);
                }
            }
        }
    }
}
