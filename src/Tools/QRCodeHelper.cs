/*
 * Builds a barcode bitmap with ZXing from a text string, choosing the symbology and QR
 * error-correction level from string codes. The text is first turned into its UTF-8 bytes, each
 * held as one character through ISO-8859-1, and that string is what the writer encodes; any
 * failure while building returns null instead of an exception.
 */
using System;
using System.Text;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;

namespace RenviRo.Tools
{
  public class QRCodeHelper
  {
    /// <summary>
    /// type selects the symbology ("0" QR to "4" PDF417) and checkCode the QR error-correction
    /// level "0"-"3"; other values add no hint.
    /// </summary>
    internal System.Drawing.Bitmap CreateQRCode(string text,string type,string checkCode,int width,int height)
    {
      // Every exception inside, including from encoding or writing, is swallowed and reported as a
      // null bitmap, so callers must test for null.
      try
        {
        string encode = "utf-8";
        string Contents = GetEncodingString(text, encode);
        ZXing.BarcodeWriter Writer = new ZXing.BarcodeWriter();
        // A type outside "0" to "4" leaves Format unset on the new writer.
        if (type.Equals("0"))//QR_CODE
        {
          Writer.Format = ZXing.BarcodeFormat.QR_CODE;
          if (checkCode.Equals("0"))
          {
            Writer.Options.Hints.Add(ZXing.EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.L);
          }
          if (checkCode.Equals("1"))
          {
            Writer.Options.Hints.Add(ZXing.EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.M);
          }
          if (checkCode.Equals("2"))
          {
            Writer.Options.Hints.Add(ZXing.EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.Q);
          }
          if (checkCode.Equals("3"))
          {
            Writer.Options.Hints.Add(ZXing.EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.H);
          }
        }
        else if (type.Equals("1"))  //DATA_MATRIX
        { 
          Writer.Format = ZXing.BarcodeFormat.DATA_MATRIX;
        }
        else if (type.Equals("2"))     //AZTEC
        {
          Writer.Format = ZXing.BarcodeFormat.AZTEC;        
        }
        else if (type.Equals("3"))    //MAXI_CODE
        {
          Writer.Format = ZXing.BarcodeFormat.MAXICODE; 
        }
        else if (type.Equals("4"))    //PDF_417
        {
          Writer.Format = ZXing.BarcodeFormat.PDF_417; 
        }
        // Output is width by height pixels without a quiet zone or human-readable text, so callers must
        // supply their own margin.
        Writer.Options.Height = height; // 指定高度  
        Writer.Options.Width = width; // 指定宽度 
        Writer.Options.Margin = 0;// 指定白色边框大小默认10   
        Writer.Options.PureBarcode = true;//不显示文字信息 
        return Writer.Write(Contents);
        }catch(Exception)
        {
          return null;
        }
    }

    /// <summary>
    /// Returns one char per byte of the target encoding: e.g. "é" becomes UTF-8 bytes C3 A9, read
    /// back through ISO-8859-1 as the two chars "Ã©".
    /// </summary>
    private string GetEncodingString(string srcString, string sEncode)
    {
      System.Text.Encoding iso = System.Text.Encoding.GetEncoding("iso-8859-1");
      System.Text.Encoding unicode = System.Text.Encoding.Unicode;
      System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(sEncode);
      byte[] unicodeBytes = unicode.GetBytes(srcString);
      // Encoding.Convert re-encodes the UTF-16 bytes into sEncode, which GetEncoding resolves by
      // name and throws on if unknown.
      byte[] encodingBytes = System.Text.Encoding.Convert(unicode, encoding, unicodeBytes);
      // ISO-8859-1 maps each of the 256 byte values to exactly one char, so no byte is lost or
      // merged when read back.
      char[] unicodeChars = new char[iso.GetCharCount(encodingBytes, 0, encodingBytes.Length)];
      iso.GetChars(encodingBytes, 0, encodingBytes.Length, unicodeChars, 0);
      return new string(unicodeChars);
    }
  }
}
