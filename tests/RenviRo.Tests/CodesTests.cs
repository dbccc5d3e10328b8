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
            BarcodeReader reader = new BarcodeReader();
            reader.Options.PossibleFormats = new[] { format };
            reader.Options.TryHarder = true;
            return reader.Decode(bmp)?.Text;
        }

        [Fact]
        public void BarCode_EncodesContentReadableBack()
        {
            // 扫描需要空白边,解码前加上
            Bitmap bar = new CreateBarCodeHelper().CreateBarCode(1, "RenviRo-123", "");
            Bitmap framed = new Bitmap(bar.Width + 40, bar.Height);
            using (Graphics g = Graphics.FromImage(framed))
            {
                g.Clear(Color.White);
                g.DrawImageUnscaled(bar, 20, 0);
            }
            Assert.Equal("RenviRo-123", Decode(framed, BarcodeFormat.CODE_128));
        }

        [Fact]
        public void QRCode_EncodesUtf8ContentReadableBack()
        {
            Bitmap qr = new QRCodeHelper().CreateQRCode("标签 RenviRo 123", "0", "1", 200, 200);
            Assert.Equal("标签 RenviRo 123", Decode(qr, BarcodeFormat.QR_CODE));
        }

        [Fact]
        public void RejectedContent_GivesNull()
        {
            CreateBarCodeHelper helper = new CreateBarCodeHelper();
            Assert.Null(helper.CreateBarCode(4, "ABCDEFGHIJKL", ""));
            Assert.Equal(0, helper.GetBarCodeWidth("4", "ABCDEFGHIJKL"));
        }
    }
}
