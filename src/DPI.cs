/*
 * Converts between millimetres and device pixels using the screen DPI. The DPI is read once per
 * process into a static field and copied into each instance.
 */
using System;
using System.Drawing;

namespace RenviRo
{
    /// <summary>
    /// 屏幕 DPI 与毫米、像素换算
    /// </summary>
    public class DPI
    {
        private static readonly SizeF screenDpi = GetScreenDpi();

        public float Dpi_x { get; set; } = screenDpi.Width;

        public float Dpi_y { get; set; } = screenDpi.Height;

        public double GetMmToPx(double mm)
        {
            // There are 25.4 mm per inch, so at 96 DPI, 10 mm gives 10 * 96 / 25.4 ≈ 37.8 px. Both
            // conversions use the horizontal DPI.
            return mm * Dpi_x / 25.4;
        }

        public double GetPxToMm(double px)
        {
            return px * 25.4 / Dpi_x;
        }

        /// <summary>
        /// 没有显示器时(如 Linux 上跑测试)按 WPF 的 96
        /// </summary>
        private static SizeF GetScreenDpi()
        {
            try
            {
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return new SizeF(g.DpiX, g.DpiY);
                }
            }
            catch (NotSupportedException)
            {
                return new SizeF(96, 96);
            }
        }
    }
}
