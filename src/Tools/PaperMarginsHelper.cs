using System.Collections.Generic;

namespace RenviRo.Tools
{
    /// <summary>
    /// 标签带宽度 → 上下(横向)或左右(纵向)不可打印的边距,以及可打印宽度的打印点数
    /// </summary>
    public class PaperMarginsHelper
    {
        /// <summary>
        /// 各宽度标签带上打印头能打到的点数(宽度取自 MainWindow.xaml.cs SetLableWidth 的 lableDic,
        /// 按宽度文字 'm' 前的数字取,"24mm(线缆用)" 同 24mm;点距为 MainWindow 传入的 dotPitchMm = 0.141mm)
        /// </summary>
        private static readonly Dictionary<double, int> headDots = new Dictionary<double, int>
        {
            { 3.5, 24 }, { 6, 32 }, { 9, 50 }, { 12, 70 }, { 18, 112 }, { 24, 128 }
        };

        /// <summary>
        /// 一侧边距(px):(带宽 - 可打印宽度) / 2
        /// </summary>
        public double GetPaperMargin(string widthText, double dotPitchMm)
        {
            double width = GetWidth(widthText);
            return new DPI().GetMmToPx((width - headDots[width] * dotPitchMm) / 2);
        }

        /// <summary>
        /// 可打印宽度的打印点数(点距 dotPitchMm):MainWindow.Print.cs 用它除以画布像素宽得出打印缩放,P3100Helper 按它出图
        /// </summary>
        public int GetByteLength(string widthText)
        {
            return headDots[GetWidth(widthText)];
        }

        private static double GetWidth(string widthText)
        {
            return double.Parse(widthText.Split('m')[0]);
        }
    }
}
