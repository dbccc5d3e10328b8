/*
 * Converts images between byte arrays, WPF bitmaps and GDI+ bitmaps, and prepares them for
 * printing. GrayImage reduces a bitmap to a set number of grey levels, and transferToNvH packs a
 * black-and-white bitmap into printer raster bytes. The byte-based helpers all go through
 * BytesToBitmapImage, which decodes the data in full at once.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RenviRo.Tools
{
    public static class ImageHelper
    {
        /// <summary>
        /// 字节 → BitmapImage(一次读完,不占用文件/流)
        /// </summary>
        /// <param name="ignoreColorProfile">忽略图片自带的颜色配置(有的图片配置坏了会解码失败)</param>
        /// <param name="freeze">冻结,可跨线程使用</param>
        public static BitmapImage BytesToBitmapImage(byte[] bytes, bool ignoreColorProfile, bool freeze)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // OnLoad decodes everything during EndInit, which is why the stream can be disposed
            // right after; these options must be set between BeginInit and EndInit.
            image.CacheOption = BitmapCacheOption.OnLoad;
            if (ignoreColorProfile)
            {
                image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            }
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                image.StreamSource = ms;
                image.EndInit();
            }
            if (freeze)
            {
                // A frozen image can no longer be changed.
                image.Freeze();
            }
            return image;
        }

        public static ImageSource BytesToImageSource(byte[] bytes)
        {
            return BytesToBitmapImage(bytes, false, false);
        }

        public static ImageSource BitmapToImageSource(Bitmap bitmap)
        {
            return BytesToBitmapImage(ControlToImageConverter.Bitmap2Byte(bitmap), false, false);
        }

        /// <summary>
        /// 图片控件的图 → JPG 字节
        /// </summary>
        public static byte[] GetJPGFromImageControl(BitmapImage image)
        {
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            // JPEG is lossy and has no alpha channel, so transparency and exact pixel values are
            // not kept.
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// 灰度图,灰阶减到 2^bit 级;bit = 1 即黑白(亮度过半为白),供打印
        /// </summary>
        public static Bitmap GrayImage(Bitmap bitmap, int bit)
        {
            int levels = (1 << bit) - 1;
            Bitmap gray = new Bitmap(bitmap.Width, bitmap.Height);
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    System.Drawing.Color c = bitmap.GetPixel(x, y);
                    double luma = (c.R * 299 + c.G * 587 + c.B * 114) / 1000.0;
                    // Example with bit = 2: levels is 3, and luma 100 gives Round(1.18) = 1, then
                    // 85. With bit = 1, luma 200 becomes 255 and luma 100 becomes 0; exactly half
                    // rounds to even, which is black.
                    int v = (int)(Math.Round(luma * levels / 255) * 255 / levels);
                    gray.SetPixel(x, y, System.Drawing.Color.FromArgb(v, v, v));
                }
            }
            return gray;
        }

        /// <summary>
        /// 黑白图 → GS v 0 光栅数据(跟在 1D 76 30 00 之后):xL xH(每行字节数)yL yH(行数),
        /// 然后逐行,每字节 8 点,高位在左,黑点为 1
        /// </summary>
        public static byte[] transferToNvH(Bitmap bitmap)
        {
            // Example: a width of 100 gives 13 bytes per row, with the last 4 bits unused, stored
            // as xL 13 and xH 0.
            int rowBytes = (bitmap.Width + 7) / 8;
            byte[] data = new byte[4 + rowBytes * bitmap.Height];
            data[0] = (byte)(rowBytes % 256);
            data[1] = (byte)(rowBytes / 256);
            data[2] = (byte)(bitmap.Height % 256);
            data[3] = (byte)(bitmap.Height / 256);
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    System.Drawing.Color c = bitmap.GetPixel(x, y);
                    // A pixel whose channel sum is under 384 (average below 128) counts as black;
                    // x = 10 sets bit 0x20 in byte 1 of its row.
                    if (c.R + c.G + c.B < 384)
                    {
                        data[4 + y * rowBytes + x / 8] |= (byte)(0x80 >> (x % 8));
                    }
                }
            }
            return data;
        }
    }
}
