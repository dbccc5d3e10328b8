/*
 * Creates a QR code bitmap through QRCodeHelper and converts it into a frozen BitmapImage,
 * returning null when no bitmap comes back.
 */
using System.Windows.Media.Imaging;

namespace RenviRo.Tools
{
    /// <summary>
    /// 生成二维码图片,类型与纠错级别见 QRCodeHelper
    /// </summary>
    public class CreateQRCodeHelper
    {
        /// <summary>
        /// 内容不能用该码制生成时返回 null
        /// </summary>
        public BitmapImage Create2DCode(string content, string type, string check, int width, int height)
        {
            return CreateBarCodeHelper.ToBitmapImage(new QRCodeHelper().CreateQRCode(content, type, check, width, height));
        }
    }
}
