using System.Windows.Controls;
using QUINModel;

namespace RenviRo.Tools
{
    /// <summary>
    /// QY-M210(Windows 驱动打印机，驱动 TSC TTP-245)
    /// </summary>
    public class M210Helper
    {
        //Windows 里的打印机名(MainWindow.Print.cs 同名)
        internal const string PrinterName = "TSC TTP-245";

        public void PrintByM210(Grid grid, PrinterModel printerModel, double matrix)
        {
            M3Helper.PrintByDriver(PrinterName, grid, printerModel, matrix);
        }
    }
}
