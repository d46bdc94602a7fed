using System.Drawing;
using System.IO;
using QRCoder;

namespace Callator.Huiwu.Core.Helper
{
    /// <summary>
    /// 二维码 (QRCoder)
    /// </summary>
    public static class QrCodeHelper
    {
        /// <summary>
        /// 生成二维码图片, width x height pixels
        /// </summary>
        public static Bitmap QrCode(string text, int width, int height)
        {
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(text ?? "", QRCodeGenerator.ECCLevel.M))
            using (var stream = new MemoryStream(new PngByteQRCode(data).GetGraphic(10)))
            using (var image = new Bitmap(stream))
            {
                return new Bitmap(image, width, height);
            }
        }
    }
}
