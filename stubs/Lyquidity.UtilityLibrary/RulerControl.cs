// Stand-in for Lyquidity.UtilityLibrary's RulerControl (not served here): a WinForms ruler that draws
// its tick marks and numbers in pixels from the members below, and marks the mouse position when
// MouseTrackingOn is set.
using System.Drawing;
using System.Windows.Forms;

namespace Lyquidity.UtilityLibrary.Controls
{
    public enum enumOrientation { orHorizontal, orVertical }

    public enum enumRulerAlignment { raTopOrLeft, raBottomOrRight }

    /// <summary>
    /// Pixels are the only scale mode in this stub, and ScaleMode is never read when painting. The
    /// library's ruler also offers other units, such as inches and centimetres.
    /// </summary>
    public enum enumScaleMode { smPixels }

    public class RulerControl : UserControl
    {
        public enumOrientation Orientation { get; set; }
        public enumRulerAlignment RulerAlignment { get; set; } = enumRulerAlignment.raBottomOrRight;
        public enumScaleMode ScaleMode { get; set; }
        // 两个主刻度间的像素数，及其间的分格数
        public int MajorInterval { get; set; } = 100;
        public int Divisions { get; set; } = 10;
        // 刻度线长 = 尺宽 / 系数（中间刻度、分格刻度）
        public int MiddleMarkFactor { get; set; } = 3;
        public int DivisionMarkFactor { get; set; } = 5;
        public double StartValue { get; set; }
        public double ZoomFactor { get; set; } = 1;
        public bool VerticalNumbers { get; set; }
        public bool MouseTrackingOn { get; set; }
        private int mousePos = -1;

        public RulerControl()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            bool horizontal = Orientation == enumOrientation.orHorizontal;
            int length = horizontal ? Width : Height;
            int depth = horizontal ? Height : Width;
            double step = MajorInterval * ZoomFactor / Divisions;
            using (StringFormat format = new StringFormat(!horizontal && VerticalNumbers ? StringFormatFlags.DirectionVertical : 0))
            using (Pen pen = new Pen(ForeColor))
            using (Brush brush = new SolidBrush(ForeColor))
            {
                for (int i = 0; i * step <= length; i++)
                {
                    int pos = (int)(i * step);
                    int mark = depth;
                    if (i % Divisions != 0)
                    {
                        mark = depth / (i % Divisions * 2 == Divisions ? MiddleMarkFactor : DivisionMarkFactor);
                    }
                    int from = RulerAlignment == enumRulerAlignment.raBottomOrRight ? depth - mark : 0;
                    if (horizontal)
                    {
                        e.Graphics.DrawLine(pen, pos, from, pos, from + mark);
                    }
                    else
                    {
                        e.Graphics.DrawLine(pen, from, pos, from + mark, pos);
                    }
                    if (i % Divisions == 0)
                    {
                        string number = (StartValue + i / Divisions * MajorInterval).ToString();
                        e.Graphics.DrawString(number, Font, brush, horizontal ? pos + 1 : 0, horizontal ? 0 : pos + 1, format);
                    }
                }
                if (MouseTrackingOn && mousePos >= 0)
                {
                    if (horizontal)
                    {
                        e.Graphics.DrawLine(pen, mousePos, 0, mousePos, depth);
                    }
                    else
                    {
                        e.Graphics.DrawLine(pen, 0, mousePos, depth, mousePos);
                    }
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            mousePos = Orientation == enumOrientation.orHorizontal ? e.X : e.Y;
            Invalidate();
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            mousePos = -1;
            Invalidate();
            base.OnMouseLeave(e);
        }
    }
}
