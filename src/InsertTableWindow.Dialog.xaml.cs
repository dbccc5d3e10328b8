/*
 * Collects rows, columns and border style for a new table, and for an existing table also its
 * position, size and rotation, then returns the model through TransfEvent. The model stores
 * pixels, while the edit fields show millimetres rounded to two places. Values are converted with
 * DPI in both directions.
 */
using QUINModel;
using System;
using System.Windows;

namespace RenviRo
{
    /// <summary>
    /// InsertTableWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InsertTableWindow : Window
    {
        // 委托
        public delegate void TransfDelegate(InsertTableModel insertTableModel);

        // 定义一个事件
        public event TransfDelegate TransfEvent;
        private InsertTableModel insertTableModel;
        private DPI dpi = new DPI();

        /// <summary>
        /// 插入新表格：只需行数、列数、边框样式
        /// </summary>
        public InsertTableWindow()
        {
            // No model is kept here; OK creates one.
            InitializeComponent();
        }

        /// <summary>
        /// 修改表格：回填原值(OldRows/OldCol 等原样带回)
        /// </summary>
        public InsertTableWindow(InsertTableModel _insertTableModel)
        {
            InitializeComponent();
            insertTableModel = _insertTableModel;
            Title = "修改表格";
            tb_Rows.Text = insertTableModel.Rows.ToString();
            tb_Col.Text = insertTableModel.Col.ToString();
            cb_LineStyle.SelectedIndex = insertTableModel.LineStyle;
            // 位置、大小为像素，显示为毫米
            tb_Left.Text = Math.Round(dpi.GetPxToMm(insertTableModel.Hlength), 2).ToString();
            tb_Top.Text = Math.Round(dpi.GetPxToMm(insertTableModel.Vlength), 2).ToString();
            tb_Width.Text = Math.Round(dpi.GetPxToMm(insertTableModel.Wlength), 2).ToString();
            tb_Height.Text = Math.Round(dpi.GetPxToMm(insertTableModel.Elength), 2).ToString();
            tb_Rotate.Text = insertTableModel.Rotate.ToString();
            sp_Edit.Visibility = Visibility.Visible;
        }

        //去掉窗体对话框左上角的logo
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            int rows, col;
            // A non-number or a count below 1 keeps the dialog open and leaves the model
            // untouched.
            if (!int.TryParse(tb_Rows.Text, out rows) || !int.TryParse(tb_Col.Text, out col) || rows < 1 || col < 1)
            {
                MessageBox.Show("请输入正确的行数和列数！");
                return;
            }
            // Only the new-table path reaches this point without a model.
            if (insertTableModel == null)
            {
                insertTableModel = new InsertTableModel();
            }
            // Position fields are read only when the model is flagged as re-edited; otherwise the
            // model's position is left as it was.
            if (insertTableModel.isAgin)
            {
                double left, top, width, height, rotate;
                // Width and height must be positive; left, top and rotation may be zero or
                // negative.
                if (!double.TryParse(tb_Left.Text, out left) || !double.TryParse(tb_Top.Text, out top) || !double.TryParse(tb_Width.Text, out width)
                    || !double.TryParse(tb_Height.Text, out height) || !double.TryParse(tb_Rotate.Text, out rotate) || width <= 0 || height <= 0)
                {
                    MessageBox.Show("请输入正确的位置、大小和旋转角度！");
                    return;
                }
                // Millimetres are converted back to pixels: 25.4 mm at 96 DPI gives 96 px.
                insertTableModel.Hlength = dpi.GetMmToPx(left);
                insertTableModel.Vlength = dpi.GetMmToPx(top);
                insertTableModel.Wlength = dpi.GetMmToPx(width);
                insertTableModel.Elength = dpi.GetMmToPx(height);
                insertTableModel.Rotate = rotate;
            }
            // Counts were checked above, so the model never receives 0 or a negative row or column
            // count.
            insertTableModel.Rows = rows;
            insertTableModel.Col = col;
            insertTableModel.LineStyle = cb_LineStyle.SelectedIndex;
            TransfEvent(insertTableModel);
            this.Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
