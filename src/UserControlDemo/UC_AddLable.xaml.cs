/*
 * Hosts the canvas of one label tab and applies the zoom by moving the shared scale into the
 * layout of each preview grid.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace RenviRo.UserControlDemo
{
    /// <summary>
    /// UC_AddLable.xaml 的交互逻辑：每个标签页的画布
    /// </summary>
    public partial class UC_AddLable : UserControl
    {
        public UC_AddLable()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 画布缩放：MainWindow 已把缩放放进 printPreview 的 RenderTransform(只缩放绘制)，
        /// 这里改为 LayoutTransform，使滚动区域随缩放变化
        /// </summary>
        public void SetControl(ScaleTransform scaleTransform)
        {
            // Only grids exactly two levels below grid_Canvas get the transform.
            foreach (var printP in grid_Canvas.Children)
            {
                if (printP is Grid)
                {
                    foreach (var printPreview in ((Grid)printP).Children)
                    {
                        // Resetting RenderTransform keeps the scale from being applied twice.
                        // LayoutTransform makes the measured size include the scale, so the scroll
                        // extents follow the zoom.
                        if (printPreview is Grid)
                        {
                            ((Grid)printPreview).RenderTransform = Transform.Identity;
                            ((Grid)printPreview).LayoutTransform = scaleTransform;
                        }
                    }
                }
            }
        }
    }
}
