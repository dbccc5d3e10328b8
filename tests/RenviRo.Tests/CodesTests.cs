/*
 * Checks the barcode helpers in three ways. It compares computed check characters with known ones
 * for EAN-13, EAN-8 and Code 39. It reads generated bar and QR images back with ZXing and compares
 * the text. It expects null or zero width when content can't be encoded as EAN-13.
 */
using System.Drawing;
using RenviRo.Tools;
using Xunit;
using ZXing;

namespace RenviRo.Tests
{
    public class CodesTests
    {
        [Theory]
        [InlineData("400638133393", "1")] // EAN-13 4006381333931
        [InlineData("9638507", "4")]      // EAN-8 96385074
        [InlineData("CODE39", "W")]       // Code 39 mod 43
        [InlineData("abc", "")]           // outside the Code 39 set
        public void GetCheckBit_GivesKnownCheckCharacter(string content, string check)
        {
            Assert.Equal(check, GetBarCodeCheckBitHelper.GetCheckBit(content));
        }

        private static string Decode(Bitmap bmp, BarcodeFormat format)
        {
            // Limiting the reader to the one expected format and turning on TryHarder keeps a
            // rendered image from being read as another symbology. The ?. gives null when nothing
            // is found.
            BarcodeReader reader = new BarcodeReader();
            reader.Options.PossibleFormats = new[] { format };
            reader.Options.TryHarder = true;
            return reader.Decode(bmp)?.Text;
        }

        // 条码内容与显示文本(内容 + GetBarShowText 加的校验位)一致
        [Theory]
        [InlineData(1, "RenviRo-123", "RenviRo-123", BarcodeFormat.CODE_128)]
        [InlineData(4, "400638133393", "4006381333931", BarcodeFormat.EAN_13)]
        public void BarCode_EncodesCaptionTextReadableBack(int barType, string content, string caption, BarcodeFormat format)
        {
            // 扫描需要空白边,解码前加上
            Bitmap bar = new CreateBarCodeHelper().CreateBarCode(barType, content, "");
            // The bar image is widened by 40 px and drawn at x = 20, which leaves a 20 px white
            // margin on each side.
            Bitmap framed = new Bitmap(bar.Width + 40, bar.Height);
            using (Graphics g = Graphics.FromImage(framed))
            {
                g.Clear(Color.White);
                g.DrawImageUnscaled(bar, 20, 0);
            }
            Assert.Equal(caption, Decode(framed, format));
        }

        [Fact]
        public void QRCode_EncodesUtf8ContentReadableBack()
        {
            // The Chinese characters and spaces show that the content survives encoding into the
            // symbol and decodes unchanged.
            Bitmap qr = new QRCodeHelper().CreateQRCode("标签 RenviRo 123", "0", "1", 200, 200);
            Assert.Equal("标签 RenviRo 123", Decode(qr, BarcodeFormat.QR_CODE));
        }

        [Fact]
        public void RejectedContent_GivesNull()
        {
            CreateBarCodeHelper helper = new CreateBarCodeHelper();
            // Twelve letters can't be EAN-13 digits (type 4). The image helper must then give null
            // and the width helper 0, not throw.
            Assert.Null(helper.CreateBarCode(4, "ABCDEFGHIJKL", ""));
            Assert.Equal(0, helper.GetBarCodeWidth("4", "ABCDEFGHIJKL"));
        }
    }
}
