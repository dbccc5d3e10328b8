/*
 * Lists the installed Windows printers and keeps only the two supported models, matched by name.
 */
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;

namespace RenviRo.Tools
{
    /// <summary>
    /// 已安装驱动的外接打印机(Windows 打印机)
    /// </summary>
    public class InstalledPrinterHelper
    {
        /// <summary>
        /// 已安装且程序支持的打印机名称(QY-M3、QY-M210;QY-M210 安装后的打印机名为其驱动名 TSC TTP-245)
        /// </summary>
        public List<string> GetInstalledPrinters()
        {
            // The rename runs before the filter, so the queue named TSC TTP-245 is kept as
            // QY-M210.
            return PrinterSettings.InstalledPrinters.Cast<string>().Select(o => o == M210Helper.PrinterName ? "QY-M210" : o).Where(o => o == "QY-M3" || o == "QY-M210").ToList();
        }
    }
}
