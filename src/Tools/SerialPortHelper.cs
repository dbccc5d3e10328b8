using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;

namespace RenviRo.Tools
{
    /// <summary>
    /// 串口打印机查询(ESC/POS 打印机信息指令 GS I n，应答前两个字节为包头)
    /// </summary>
    public class SerialPortHelper
    {
        private const byte Version = 0x41;   //固件版本
        private const byte Model = 0x43;     //型号(产品编号)
        private const byte Serial = 0x44;    //序列号
        private const byte Mac = 0x70;       //MAC地址(厂商扩展)

        /// <summary>
        /// 打开串口(115200 8N1，读超时短，无应答不卡住)
        /// </summary>
        internal static SerialPort OpenPort(string com)
        {
            // The 300 ms read timeout ends a reply in Ask and lets a silent port return quickly.
            SerialPort port = new SerialPort(com, 115200, Parity.None, 8, StopBits.One) { RtsEnable = true, ReadTimeout = 300 };
            port.Open();
            return port;
        }

        /// <summary>
        /// 各串口上应答的打印机产品编号
        /// </summary>
        public List<string> GetProductNumBySerialPort()
        {
            List<string> list = new List<string>();
            foreach (string com in SerialPort.GetPortNames())
            {
                string reply = Ask(com, Model);
                // Replies of two bytes or fewer hold no model text and are skipped.
                if (reply.Length > 2)
                {
                    list.Add(reply.Substring(2));
                }
            }
            return list;
        }

        /// <summary>
        /// 查找该产品编号的打印机：[序列号, 串口]，没有则为空字符串
        /// </summary>
        public string[] CheckSerialPort(string productNum)
        {
            foreach (string com in SerialPort.GetPortNames())
            {
                string reply = Ask(com, Model);
                if (reply.Length > 2 && reply.Substring(2) == productNum)
                {
                    // The serial number is asked only on the port whose model matched, and the
                    // scan stops at the first match.
                    return new string[] { Ask(com, Serial), com };
                }
            }
            return new string[] { "", "" };
        }

        public string GetPrinterMac(string com)
        {
            return Ask(com, Mac);
        }

        public string GetVersion(string com)
        {
            return Ask(com, Version);
        }

        /// <summary>
        /// 发送固件文件到打印机串口
        /// </summary>
        public bool SendFirmware(string com, byte[] firmware)
        {
            try
            {
                using (SerialPort port = OpenPort(com))
                {
                    port.Write(firmware, 0, firmware.Length);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 发送 GS I n 并读取应答，串口不存在或无应答返回空字符串
        /// </summary>
        private string Ask(string com, byte n)
        {
            List<byte> reply = new List<byte>();
            try
            {
                using (SerialPort port = OpenPort(com))
                {
                    port.Write(new byte[] { 0x1d, 0x49, n }, 0, 3);
                    // Bytes are read until 256 have arrived or ReadByte times out. The timeout
                    // exception ends the loop and keeps what was already read.
                    while (reply.Count < 256)
                    {
                        reply.Add((byte)port.ReadByte());
                    }
                }
            }
            catch (Exception)
            {
                //读超时即应答结束
            }
            // Code page 28591 (ISO-8859-1) maps each byte to one char, so the header stays two
            // chars. Trailing zero bytes are trimmed.
            return Encoding.GetEncoding(28591).GetString(reply.ToArray()).TrimEnd('\0');
        }
    }
}
