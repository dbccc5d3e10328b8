/*
 * A thumb that resizes the ContentControl it is templated into. Each drag delta changes Width and
 * Height, clamped to at least 10, and adds the size change actually applied to dx and dy. When the
 * drag ends with a nonzero total, that total is recorded as one Zoom undo step and the edit flag
 * is set.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RenviRo
{
    /// <summary>
    /// DesignerItemStyle 右下角的缩放点: 拖动改变元素容器(ContentControl)的宽高, 松开后放入回退(Zoom)
    /// </summary>
    public class ResizeThumb : Thumb
    {
        private double dx = 0;
        private double dy = 0;

        public ResizeThumb()
        {
            DragStarted += (s, e) => { dx = 0; dy = 0; };
            DragDelta += ResizeThumb_DragDelta;
            DragCompleted += ResizeThumb_DragCompleted;
        }

        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ContentControl cc = TemplatedParent as ContentControl;
            if (cc == null) return;
            //最小 10 像素
            double oldW = double.IsNaN(cc.Width) ? cc.ActualWidth : cc.Width;
            double oldH = double.IsNaN(cc.Height) ? cc.ActualHeight : cc.Height;
            double w = Math.Max(oldW + e.HorizontalChange, 10);
            double h = Math.Max(oldH + e.VerticalChange, 10);
            // Adds the clamped change, not the raw mouse delta. For example, at width 12 a drag of
            // -5 stops at 10 and adds -2.
            dx += w - oldW;
            dy += h - oldH;
            cc.Width = w;
            cc.Height = h;
        }

        private void ResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            ContentControl cc = TemplatedParent as ContentControl;
            if (cc != null && (dx != 0 || dy != 0))
            {
                CommandStack.AddUndo(cc, CommandTypes.Zoom, dx, dy);
                Global.isEdit = true;
            }
        }
    }
}
