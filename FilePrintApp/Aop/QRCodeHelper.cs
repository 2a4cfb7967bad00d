/*
 * Renders text as a QR code, either as a WPF image for display or as a GDI+ bitmap with a logo in
 * its center.
 */
using System.Drawing;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QRCoder;
using Color = System.Drawing.Color;

namespace FilePrintApp.Aop
{
    /// <summary>
    /// 二维码图片（QRCoder）
    /// </summary>
    public class QRCodeHelper
    {
        /// <summary>
        /// WPF 图片
        /// </summary>
        public static ImageSource GenerateImageSource(string sText, int nWidth, int nHeight)
        {
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(sText, QRCodeGenerator.ECCLevel.M))
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // Each module is 20 pixels, and the PNG is decoded at nWidth x nHeight, so the
                // large source is scaled down as it loads.
                image.StreamSource = new MemoryStream(new PngByteQRCode(data).GetGraphic(20));
                image.DecodePixelWidth = nWidth;
                image.DecodePixelHeight = nHeight;
                // OnLoad decodes the whole stream during EndInit, so the image no longer needs the
                // MemoryStream afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                return image;
            }
        }

        /// <summary>
        /// 中间带图标的二维码，缩放为 nWidth x nHeight
        /// </summary>
        public static Bitmap GenerateBitmapWithLogo(string sText, int nWidth, int nHeight, Bitmap logo)
        {
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(sText, QRCodeGenerator.ECCLevel.H))
            using (Bitmap code = new QRCode(data).GetGraphic(20, Color.Black, Color.White, logo))
            {
                // The new Bitmap holds its own scaled copy, so disposing code here is fine; the
                // caller owns the result and still owns logo.
                return new Bitmap(code, nWidth, nHeight);
            }
        }
    }
}
