using System.Windows.Controls;
using QUINModel;

namespace RenviRo.Tools
{
    /// <summary>
    /// QY-M210(Windows 驱动打印机，驱动 TSC TTP-245)
    /// </summary>
    public class M210Helper
    {
        public void PrintByM210(Grid grid, PrinterModel printerModel, double matrix)
        {
            M3Helper.PrintByDriver("QY-M210", grid, printerModel, matrix);
        }
    }
}
