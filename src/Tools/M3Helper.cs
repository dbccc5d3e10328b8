/*
 * Prints label canvases through the Windows print system and checks the QY-M3 queue. PrintByDriver
 * renders the grid to a bitmap at printer dot resolution, sizes it to the label's real millimetres
 * and sends it to a named queue. Both printer helpers call it.
 */
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using QUINModel;

namespace RenviRo.Tools
{
    /// <summary>
    /// QY-M3(Windows 驱动打印机)
    /// </summary>
    public class M3Helper
    {
        public string CheckM3()
        {
            return new InstalledPrinterHelper().GetInstalledPrinters().Contains("QY-M3") ? "QY-M3" : "";
        }

        /// <summary>
        /// 打印队列是否就绪
        /// </summary>
        public bool GetCheckOnline()
        {
            try
            {
                using (PrintQueue queue = new LocalPrintServer().GetPrintQueue("QY-M3"))
                {
                    // Any one of the three states counts as not ready, and print-system exceptions
                    // from opening the queue are treated as offline.
                    return !queue.IsOffline && !queue.IsNotAvailable && !queue.IsInError;
                }
            }
            catch (PrintSystemException)
            {
                return false;
            }
        }

        public void PrintByM3(Grid grid, PrinterModel printerModel, double matrix)
        {
            PrintByDriver("QY-M3", grid, printerModel, matrix);
        }

        /// <summary>
        /// 标签按打印机点数截图(每毫米8点)，按实际毫米尺寸交给 Windows 打印
        /// </summary>
        internal static void PrintByDriver(string printerName, Grid grid, PrinterModel printerModel, double matrix)
        {
            System.Drawing.Bitmap bmp = ControlToImageConverter.CreateNotRenderedElementScreenshot(grid, true, matrix);
            // Bitmap pixels are printer dots at 8 per mm. Dividing 96/25.4 DIP per mm by 8 gives
            // about 0.472 DIP per dot, so 400 dots become 50 mm, about 189 DIP.
            double dotToDip = 96 / 25.4 / 8;
            Image image = new Image { Source = ImageHelper.BitmapToImageSource(bmp), Width = bmp.Width * dotToDip, Height = bmp.Height * dotToDip };
            // The image is not in any visual tree, so it is measured and arranged here to give it
            // a size before PrintVisual.
            image.Measure(new Size(image.Width, image.Height));
            image.Arrange(new Rect(0, 0, image.Width, image.Height));

            PrintDialog dialog = new PrintDialog { PrintQueue = new LocalPrintServer().GetPrintQueue(printerName) };
            dialog.PrintTicket = dialog.PrintQueue.DefaultPrintTicket;
            // With automatic paging only one copy is requested, and the job is repeated elsewhere.
            dialog.PrintTicket.CopyCount = printerModel.AutoPage ? 1 : printerModel.CopyNumber;
            dialog.PrintTicket.PageOrientation = printerModel.LabelHorizontal ? PageOrientation.Landscape : PageOrientation.Portrait;
            dialog.PrintVisual(image, "标签");
        }
    }
}
