/*
 * Turns a rendered WPF element into a grayscale bitmap, optionally rotated, then into raster bytes
 * behind a four-byte command parsed from hex. ComPrinter opens a serial port at 115200 baud, 8N1,
 * and for each copy writes an initialise sequence, an offset sequence and that image block,
 * closing the port afterwards. StreamWriterFile can dump any byte array as hex text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static RenviRo.Tools.ControlToImageConverter;
using static RenviRo.Tools.ImageHelper;

namespace RenviRo.Tools
{
    public class P3100Helper
    {
        /// <summary>
        /// Replaced with a new port on every ComPrinter call and left closed when that call
        /// returns.
        /// </summary>
        public System.IO.Ports.SerialPort serialPort;

        public void ComPrinter(FrameworkElement framework, string comNumber, string lableWidth, bool isHorizontal, QUINModel.PrinterModel printerModel = null, double matrix = 1)
        {
            DPI dpi = new DPI();
            double width = dpi.GetPxToMm(framework.ActualWidth);
            double height = dpi.GetPxToMm(framework.ActualHeight);

            PaperMarginsHelper paperMarginsHelper = new PaperMarginsHelper();
            int bytes = paperMarginsHelper.GetByteLength(lableWidth);//计算使用纸带宽度byte位数
            //预览截图
            System.Drawing.Bitmap bmp = CreateNotRenderedElementScreenshot(framework, true, matrix);
            //生成灰度图片
            System.Drawing.Bitmap grayBmp = GrayImage(bmp, 1);

            // Turning the bitmap 90 degrees clockwise before conversion swaps its width and height
            // in the raster.
            if (isHorizontal == true)
            {
                grayBmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
            }

            byte[] zhixingma = HexStringToByteArray("1D763000");
            byte[] imageBlackByte = ImageHelper.transferToNvH(grayBmp);
            // The command prefix and the image bytes are joined once, so each copy needs only a
            // single Write for the image.
            byte[] SendByteArray = new byte[zhixingma.Length + imageBlackByte.Length];
            zhixingma.CopyTo(SendByteArray, 0);
            imageBlackByte.CopyTo(SendByteArray, zhixingma.Length);

            byte[] printAreaInitValue = new byte[2] { 0x1b, 0x40 };//初始化打印区域
            byte[] printOffset = HexStringToByteArray("1F110204");//进纸2.5mm，切刀位置 32点
            serialPort = new SerialPort(comNumber, 115200, Parity.None, 8, StopBits.One);//P3D默认波特率 
            serialPort.ReceivedBytesThreshold = 1;
            serialPort.RtsEnable = true;
            // Open sits outside the try, so if it throws there is nothing to close and the
            // exception reaches the caller.
            serialPort.Open();//连接打印机
            try
            {
                if (printerModel != null && !printerModel.AutoPage)
                {
                    for (int pages = 0; pages < printerModel.CopyNumber; pages++)
                    {
                        serialPort.Write(printAreaInitValue, 0, printAreaInitValue.Length);
                        serialPort.Write(printOffset, 0, printOffset.Length);
                        serialPort.Write(SendByteArray, 0, SendByteArray.Length);
                    }
                }
                else
                {
                    // Reached when printerModel is null, giving one copy, or when AutoPage is
                    // true, giving CopyNumber copies; a CopyNumber of zero or less sends nothing.
                    int copyNumber = printerModel != null ? printerModel.CopyNumber : 1;
                    for (int pages = 0; pages < copyNumber; pages++)
                    {
                        serialPort.Write(printAreaInitValue, 0, printAreaInitValue.Length);
                        serialPort.Write(printOffset, 0, printOffset.Length);
                        serialPort.Write(SendByteArray, 0, SendByteArray.Length);
                    }
                }
            }
            finally
            {
                // The port is closed whether or not every write succeeds, so the next print can
                // open it again.
                serialPort.Close();
            }
        }


        /// <summary>
        /// Parses hex digit pairs, e.g. "1F110204" gives 0x1F, 0x11, 0x02, 0x04; an odd length
        /// makes the last Substring throw and a non-hex digit makes Convert.ToByte throw.
        /// </summary>
        public byte[] HexStringToByteArray(string s)
        {
            s = s.Replace("\u00A0\u00A0\u00A0", "\u00A0");
            byte[] buffer = new byte[s.Length / 2];
            for (int i = 0; i < s.Length; i += 2)
                buffer[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);
            return buffer;
        }

        //把每个字节以十六进制写入文件
        private void StreamWriterFile(byte[] resArr)
        {
            string fileUrl;
            fileUrl = AppDomain.CurrentDomain.BaseDirectory + "temp\\test3.txt";
            FileInfo f = new FileInfo(fileUrl);
            // CreateText replaces any existing file and throws if the temp folder does not exist.
            var writer = f.CreateText();
            foreach (var item in resArr)
            {
                // Each byte becomes two uppercase hex digits and a space, e.g. 10 becomes "0A ".
                string s = item.ToString("X");
                s = s.Length < 2 ? "0" + s : s;
                writer.Write(s + " ");
            }

            writer.Close();
        }
    }
}
