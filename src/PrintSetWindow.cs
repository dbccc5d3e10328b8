/*
 * Reuses PrinterWindow as a separate print settings dialog. The base tab is collapsed, the second
 * tab is shown and selected, and extra Click handlers close the window when submit or cancel is
 * pressed.
 */
using QUINModel;
using System.Windows;

namespace RenviRo
{
    /// <summary>
    /// 打印设置：即 PrinterWindow 的"属性"页(宽度列表、长度、页边距、自动长度、方向)单独打开
    /// </summary>
    public class PrintSetWindow : PrinterWindow
    {
        public PrintSetWindow(PrinterModel printerModel) : base(printerModel)
        {
            Title = "打印设置";
            tab_Base.Visibility = Visibility.Collapsed;
            tab_More.Visibility = Visibility.Visible;
            tab_Printer.SelectedIndex = 1;
            // PrinterWindow 的确定/取消只切回"基本"页，这里改为关闭窗口(在其 TransfEvent 之后)
            btn_submit.Click += (sender, e) => Close();
            btn_MoreCancel.Click += (sender, e) => Close();
        }
    }
}
