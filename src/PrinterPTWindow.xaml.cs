/*
 * Print dialog that reads the printer name, bulk flag and row count from a PrinterModel. On
 * confirm it checks the copy count and range, writes PrinterRange, CopyNumber and AutoPage back
 * into the same model, and passes it to TransfEventPrint. The range group appears only for bulk
 * printing, with the end field filled from RowsCount. Any failed check shows a message and keeps
 * the dialog open without raising the event.
 */
using QUINModel;
using System;
using System.Windows;

namespace RenviRo
{
    /// <summary>
    /// PrinterPTWindow.xaml 的交互逻辑：热敏打印机的打印对话框
    /// </summary>
    public partial class PrinterPTWindow : Window
    {
        // 委托
        public delegate void TransfDelegatePrint(PrinterModel printerModel);

        // 定义一个事件
        public event TransfDelegatePrint TransfEventPrint;
        private PrinterModel printerModel;

        public PrinterPTWindow(PrinterModel _printerModel)
        {
            InitializeComponent();
            printerModel = _printerModel;
            tb_PrintName.Text = printerModel.PrinterName;
            if (printerModel.IsBulkPrint)
            {
                gb_PrintRange.Visibility = Visibility.Visible;
                txt_end.Text = printerModel.RowsCount.ToString();
            }
        }

        //去掉窗体对话框左上角的logo
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            int copyNumber;
            // The copy count must be a whole number of at least 1. For example, 0 or 2.5 is
            // rejected.
            if (!int.TryParse(tb_CopyNum.Text, out copyNumber) || copyNumber < 1)
            {
                MessageBox.Show("请输入正确的份数！");
                return;
            }
            // 接收方不判空，PrinterRange 总要有值："all"、"current" 或 "起始行_结束行"(从1开始，含结束行)
            printerModel.PrinterRange = "all";
            if (rb_Current.IsChecked == true)
            {
                printerModel.PrinterRange = "current";
            }
            else if (rb_Scope.IsChecked == true)
            {
                int begin, end;
                // Rows are 1-based and inclusive. With RowsCount 20, begin 3 and end 7 give "3_7",
                // while begin 0, a begin above the end, or an end of 21 is rejected.
                if (!int.TryParse(txt_begin.Text, out begin) || !int.TryParse(txt_end.Text, out end) || begin < 1 || begin > end || end > printerModel.RowsCount)
                {
                    MessageBox.Show("请输入正确的打印范围！");
                    return;
                }
                printerModel.PrinterRange = begin + "_" + end;
            }
            printerModel.CopyNumber = copyNumber;
            // 自动分页只用于批量打印多行(整个范围按份数重复)
            printerModel.AutoPage = cb_AutoPage.IsChecked == true && printerModel.IsBulkPrint && rb_Current.IsChecked != true;
            TransfEventPrint(printerModel);
            this.Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
