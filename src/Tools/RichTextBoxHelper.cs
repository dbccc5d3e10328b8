/*
 * Saves and loads the whole document of a rich text box as an RTF file, and writes raw bytes to a
 * file.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RenviRo.Tools
{
    /// <summary>
    /// 富文本框内容以 RTF 存取
    /// </summary>
    public static class RichTextBoxHelper
    {
        public static void SaveFile(string path, RichTextBox rtb)
        {
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                // FileMode.Create truncates an existing file, so the RTF replaces its old content.
                new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd).Save(fs, DataFormats.Rtf);
            }
        }

        public static void LoadFile(string path, RichTextBox rtb)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // The range spans the whole document, so loading replaces all current content. A
                // missing file throws.
                new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd).Load(fs, DataFormats.Rtf);
            }
        }

        public static void ByteToFile(byte[] bytes, string path)
        {
            File.WriteAllBytes(path, bytes);
        }
    }
}
