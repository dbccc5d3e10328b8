using System;
using System.Drawing;
using System.IO;
using System.Text;

namespace RenviRo.Tools
{
    /// <summary>
    /// .lbl 文件内容:标签 json 的 UTF-8 字节
    /// 保存:Encoded(json) 得到这些字节的 Base64,SaveFile 把它解成字节写入文件
    /// 打开:Decode(Convert.ToBase64String(File2Bytes(path))) 得回 json
    /// </summary>
    public class StringAndBinaryHelper
    {
        /// <summary>
        /// 读出文件全部字节
        /// </summary>
        public byte[] File2Bytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// 文本 → UTF-8 字节的 Base64
        /// </summary>
        public string Encoded(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// UTF-8 字节的 Base64 → 文本
        /// </summary>
        public string Decode(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        /// <summary>
        /// Base64 图片(可带 "data:image/png;base64," 前缀)→ Bitmap
        /// </summary>
        public Bitmap base64ToImage(string base64)
        {
            byte[] bytes = Convert.FromBase64String(base64.Substring(base64.IndexOf(',') + 1));
            using (MemoryStream ms = new MemoryStream(bytes))
            using (Image image = Image.FromStream(ms))
            {
                return new Bitmap(image);
            }
        }
    }
}
