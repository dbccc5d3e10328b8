/*
 * Dialog that edits one table cell dimension. The model's pixel size is shown in millimetres
 * rounded to 2 decimals, and on confirm the typed millimetres are converted back to pixels, stored
 * in the same model and passed to TransfEvent. SetCellType only supplies the title, label and
 * error text.
 */
using QUINModel;
using System;
using System.Windows;

namespace RenviRo
{
    /// <summary>
    /// SetTableCellSizeWindow.xaml 的交互逻辑：手动输入单元格高度/宽度
    /// </summary>
    public partial class SetTableCellSizeWindow : Window
    {
        // 委托
        public delegate void TransfDelegate(SetTableCellSizeModel setTableCellSizeModel);

        // 定义一个事件
        public event TransfDelegate TransfEvent;
        private SetTableCellSizeModel setTableCellSizeModel;
        private DPI dpi = new DPI();

        /// <summary>
        /// SetCellType 为"高度"或"宽度"，CellSize 为像素，显示为毫米
        /// </summary>
        public SetTableCellSizeWindow(SetTableCellSizeModel _setTableCellSizeModel)
        {
            InitializeComponent();
            setTableCellSizeModel = _setTableCellSizeModel;
            Title = "设置" + setTableCellSizeModel.SetCellType;
            tb_CellType.Text = setTableCellSizeModel.SetCellType + "(mm)：";
            // The rounding affects only the text shown here. CellSize itself is replaced only when
            // the user confirms.
            tb_CellSize.Text = Math.Round(dpi.GetPxToMm(setTableCellSizeModel.CellSize), 2).ToString();
        }

        //去掉窗体对话框左上角的logo
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            double cellSize;
            // Rejects non-numbers, zero and negatives such as 0 or -2. The text is parsed in the
            // current culture's number format.
            if (!double.TryParse(tb_CellSize.Text, out cellSize) || cellSize <= 0)
            {
                MessageBox.Show("请输入正确的" + setTableCellSizeModel.SetCellType + "！");
                return;
            }
            setTableCellSizeModel.CellSize = dpi.GetMmToPx(cellSize);
            TransfEvent(setTableCellSizeModel);
            this.Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
