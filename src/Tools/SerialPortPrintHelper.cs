/*
 * Prints a label on a serial thermal printer. The grid is captured, made black and white, clipped
 * to the head width and converted to raster data, and each copy is sent after a heat check.
 * Results go out through TransfEventPrintBack. When the port fails, a message box is shown
 * instead.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Controls;
using QUINModel;

namespace RenviRo.Tools
{
    /// <summary>
    /// 串口热敏标签打印(ESC/POS 光栅位图)
    /// </summary>
    public class SerialPortPrintHelper
    {
        /// <summary>
        /// 打印结果回传：false 为打印机温度过高，true 为已发送
        /// </summary>
        public event Action<bool, string> TransfEventPrintBack;

        public void ComPrinterByTP(Grid grid, string com, int width, bool isHorizontal, PrinterModel printerModel, double matrix)
        {
            //截图并转黑白，宽度不超过打印头(每毫米8点)
            Bitmap bmp = ImageHelper.GrayImage(ControlToImageConverter.CreateNotRenderedElementScreenshot(grid, true, matrix), 1);
            // width is in mm at 8 dots per mm, so a 48 mm head clips everything past 384 pixels.
            // The left part is kept.
            if (bmp.Width > width * 8)
            {
                bmp = bmp.Clone(new Rectangle(0, 0, width * 8, bmp.Height), bmp.PixelFormat);
            }
            byte[] image = ImageHelper.transferToNvH(bmp);
            //批量自动分页时由调用方循环份数
            int copies = printerModel == null || printerModel.AutoPage ? 1 : printerModel.CopyNumber;

            try
            {
                using (SerialPort port = SerialPortHelper.OpenPort(com))
                {
                    for (int i = 0; i < copies; i++)
                    {
                        // The heat check runs before every copy, so a printer that overheats
                        // partway through a run skips the remaining copies and no completion event
                        // is raised.
                        if (IsOverheat(port))
                        {
                            TransfEventPrintBack?.Invoke(false, "打印机温度过高");
                            return;
                        }
                        port.Write(new byte[] { 0x1b, 0x40, 0x1d, 0x76, 0x30, 0x00 }, 0, 6);//初始化 + 光栅位图
                        port.Write(image, 0, image.Length);
                        port.Write(new byte[] { 0x1d, 0x0c }, 0, 2);//走纸到下一张标签
                    }
                }
            }
            catch (Exception ex)
            {
                //串口不存在、被占用或写入失败
                ExceptionClass.WriteException(ExceptionClass.GetExceptionMsg(ex, "数据异常\r\n"));
                System.Windows.MessageBox.Show("没有找到打印机，请确认是否正确连接。");
                return;
            }
            TransfEventPrintBack?.Invoke(true, "打印完成");
        }

        /// <summary>
        /// 实时状态 DLE EOT 3(错误状态)，bit6 为可自动恢复错误(打印头过热)
        /// </summary>
        private bool IsOverheat(SerialPort port)
        {
            port.Write(new byte[] { 0x10, 0x04, 0x03 }, 0, 3);
            try
            {
                return (port.ReadByte() & 0x40) != 0;
            }
            catch (TimeoutException)
            {
                // If no status byte arrives within the port's 300 ms timeout, the printer is
                // treated as not overheated and printing goes on.
                return false;
            }
        }
    }
}
