/*
 * Renders a WPF element into a System.Drawing Bitmap at a chosen scale, and encodes a Bitmap as
 * PNG bytes. Rendering paints the element through a VisualBrush onto a new DrawingVisual, so only
 * the element's own layout box is captured. The result then passes through PNG encoding to cross
 * from WPF to GDI+.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RenviRo.Tools
{
    public static class ControlToImageConverter
    {
        /// <summary>
        /// 把控件画成图片(只取控件自身的布局区域,不受它在窗口中的位置和缩放变换影响),像素为控件大小 × scale
        /// </summary>
        /// <param name="whiteBackground">先铺白底(打印转黑白时透明处算白)</param>
        /// <returns>控件还没有大小时为 null</returns>
        public static Bitmap CreateNotRenderedElementScreenshot(FrameworkElement element, bool whiteBackground, double scale)
        {
            // Example: an element 100.4 px wide at scale 2 gives Round(200.8) = 201 pixels.
            int width = (int)System.Math.Round(element.ActualWidth * scale);
            int height = (int)System.Math.Round(element.ActualHeight * scale);
            if (width <= 0 || height <= 0)
            {
                return null;
            }
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                System.Windows.Rect rect = new System.Windows.Rect(0, 0, width, height);
                if (whiteBackground)
                {
                    dc.DrawRectangle(System.Windows.Media.Brushes.White, null, rect);
                }
                // The absolute viewbox is exactly the element's layout size, and Fill stretches it
                // over the whole bitmap, which is what applies the scale.
                dc.DrawRectangle(new VisualBrush(element) { Stretch = Stretch.Fill, ViewboxUnits = BrushMappingMode.Absolute, Viewbox = new System.Windows.Rect(0, 0, element.ActualWidth, element.ActualHeight) }, null, rect);
            }
            RenderTargetBitmap rtb = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            rtb.Render(visual);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(rtb));
            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                // GDI+ needs the source stream open for an image's lifetime, so the image is
                // copied into a new Bitmap before the stream is disposed.
                using (System.Drawing.Image image = System.Drawing.Image.FromStream(ms))
                {
                    return new Bitmap(image);
                }
            }
        }

        /// <summary>
        /// Bitmap → PNG 字节
        /// </summary>
        public static byte[] Bitmap2Byte(Bitmap bitmap)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
