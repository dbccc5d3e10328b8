/*
 * Produces one-dimensional barcode images with ZXing. CreateBarCode adjusts the content for each
 * symbology, adding check or start/stop characters, and writes a minimal bitmap. The public
 * methods either wrap that bitmap as a frozen WPF image or report its width. Content that the
 * chosen format cannot encode yields null, or a width of 0.
 */
using QUINModel;
using System;
using System.Drawing;
using System.Windows.Media.Imaging;
using ZXing;

namespace RenviRo.Tools
{
    /// <summary>
    /// 生成一维码图片
    /// </summary>
    public class CreateBarCodeHelper
    {
        /// <summary>
        /// 条码类型编号(BarCodeModel.BarType,标签文件的 qrCodeType,见 Global.barCodeTypeDic)→ ZXing 码制
        /// </summary>
        private static readonly BarcodeFormat[] barFormats =
        {
            BarcodeFormat.CODE_39, BarcodeFormat.CODE_128, BarcodeFormat.CODE_93, BarcodeFormat.UPC_A,
            BarcodeFormat.EAN_13, BarcodeFormat.EAN_8, BarcodeFormat.CODABAR, BarcodeFormat.ITF
        };

        /// <summary>
        /// 内容不能用该码制生成时返回 null
        /// </summary>
        public BitmapImage CreateBarCodeImage(BarCodeModel model)
        {
            return ToBitmapImage(CreateBarCode(model.BarType, model.Content, model.StarCode));
        }

        /// <summary>
        /// 条码图片宽度(像素),不能生成时为 0
        /// </summary>
        public int GetBarCodeWidth(string barType, string content)
        {
            Bitmap bmp = CreateBarCode(Convert.ToInt32(barType), content, "");
            return bmp == null ? 0 : bmp.Width;
        }

        /// <summary>
        /// 每个模块 1 像素宽,无空白边,不带文字(文字由调用处另加);
        /// 调用处把控件宽度取图片宽度的整数倍,条纹放大后仍是整像素。
        /// </summary>
        internal Bitmap CreateBarCode(int barType, string content, string starCode)
        {
            if (string.IsNullOrEmpty(content))
            {
                return null;
            }
            try
            {
                if (barType == 6)//NW-7 前后加起止符
                {
                    content = starCode + content + starCode;
                }
                else if (barType == 7)//交叉25码:与显示文本一致,补成偶数位并加校验位
                {
                    // ITF needs an even digit count: "1234" becomes "0" + "1234" + "8" = "012348",
                    // while "123" becomes "1236".
                    content = (content.Length % 2 == 0 ? "0" : "") + content + GetBarCodeCheckBitHelper.GetCheckBit(content);
                }
                else if (barType == 0 || barType == 1 || barType == 4 || barType == 5)//39码、128码、EAN-13、EAN-8:与显示文本一致,加校验位
                {
                    // For non-numeric Code 39 or Code 128 text, the mod-43 character is appended,
                    // or nothing when a character is outside the Code 39 set.
                    content += GetBarCodeCheckBitHelper.GetCheckBit(content);
                }
                BarcodeWriter writer = new BarcodeWriter();
                writer.Format = barFormats[barType];
                writer.Options.Height = 40;//30pt@96dpi,显示时拉伸
                // A width of 1 makes ZXing use its minimum width, one pixel per module.
                writer.Options.Width = 1;//取最小宽度,每模块 1 像素
                writer.Options.Margin = 0;
                writer.Options.PureBarcode = true;
                return writer.Write(content);
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static BitmapImage ToBitmapImage(Bitmap bmp)
        {
            return bmp == null ? null : ImageHelper.BytesToBitmapImage(ControlToImageConverter.Bitmap2Byte(bmp), false, true);
        }
    }
}
