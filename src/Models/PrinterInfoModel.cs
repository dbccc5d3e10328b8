/*
 * Describes a printer and its paper setup: the selected index, name, number, SN, COM port and MAC
 * address, paper width, height and spacing, density, direction and speed as integers, and
 * heat-sensitive support.
 */
namespace QUINModel
{
    public class PrinterInfoModel
    {
        public int checkPrinterIndex { get; set; }
        public string checkPrinterName { get; set; }
        public string checkPrinterNum { get; set; }
        public string checkPrinterSN { get; set; }
        public string comNumber { get; set; }
        public double PaperHeight { get; set; }
        public int PaperSpacing { get; set; }
        public double PaperWidth { get; set; }
        public int PrintDensity { get; set; }
        public int PrintDirection { get; set; }
        public string printerMac { get; set; }
        public int PrintSpeed { get; set; }
        public bool supportHeatSensitive { get; set; }
    }
}
