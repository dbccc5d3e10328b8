/*
 * Holds the position, size and rotation fields shared by the element dialogs. It fills them from
 * numbers and reads them back with a check.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenviRo
{
    /// <summary>
    /// 元素对话框共用的位置、大小、旋转输入(单位与画布相同，像素)
    /// </summary>
    public partial class UC_Position : UserControl
    {
        public UC_Position()
        {
            InitializeComponent();
        }

        // 不需要大小的对话框(文本、时间)隐藏宽高
        public bool ShowSize
        {
            set
            {
                Visibility v = value ? Visibility.Visible : Visibility.Collapsed;
                tb_W.Visibility = txt_W.Visibility = tb_E.Visibility = txt_E.Visibility = v;
            }
        }

        public void SetValue(double h, double v, double w, double e, double rotate)
        {
            // "0.##" shows at most two decimals and no trailing zeros: 12.345 becomes 12.35, and
            // 10 becomes 10.
            txt_H.Text = h.ToString("0.##");
            txt_V.Text = v.ToString("0.##");
            txt_W.Text = w.ToString("0.##");
            txt_E.Text = e.ToString("0.##");
            // 模板里可能有 0/90/180/270 以外的角度
            if (!cb_Rotate.Items.Contains(rotate.ToString()))
            {
                // An angle such as 45 is added as an item so that SelectedItem below can match it,
                // and the list keeps it afterwards.
                cb_Rotate.Items.Add(rotate.ToString());
            }
            cb_Rotate.SelectedItem = rotate.ToString();
        }

        /// <summary>
        /// Reads the boxes; when one is not a number it says so and returns false.
        /// </summary>
        public bool GetValue(out double h, out double v, out double w, out double e, out double rotate)
        {
            // The && chain stops at the first box that fails, so TryParse may not assign the later
            // out values. This line gives them 0.
            h = v = w = e = 0;
            rotate = double.Parse(cb_Rotate.SelectedItem.ToString());
            bool ok = double.TryParse(txt_H.Text, out h) && double.TryParse(txt_V.Text, out v)
                && double.TryParse(txt_W.Text, out w) && double.TryParse(txt_E.Text, out e);
            if (!ok)
            {
                MessageBox.Show("位置和大小请输入数字");
            }
            return ok;
        }
    }
}
