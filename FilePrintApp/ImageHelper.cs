/*
 * Resizes an image file to a fixed width and height and writes the result to a new path, choosing
 * the encoder from the source format. The whole source is drawn into the whole target rectangle,
 * so aspect ratio is not kept: an 800x600 source at 200x200 is squeezed horizontally. GIF sources
 * are saved as PNG. Formats with a matching encoder are saved at quality 100, and any other format
 * through its raw format.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using Drawing2D = System.Drawing.Drawing2D;
using Imaging = System.Drawing.Imaging;

namespace FilePrintApp
{
    public class ImageHelper
    {
        /// <summary>
        /// 生成缩略图
        /// </summary>
        /// <param name="srcPath">传入图片路径</param>
        /// <param name="destPath">传出图片路径</param>
        /// <param name="width">指定宽度</param>
        /// <param name="height">指定高度</param>
        /// <returns></returns>
        public static void CreateThumbnailPicture(string srcPath, string destPath, int width, int height)
        {
            using Image imgSrc = Image.FromFile(srcPath);
            using Bitmap bmpDest = new Bitmap(width, height);
            using Graphics gDest = Graphics.FromImage(bmpDest);
            // The transparent background shows only where the drawn image itself has transparency.
            gDest.Clear(Color.Transparent);
            //model soft/hard
            gDest.PixelOffsetMode = Drawing2D.PixelOffsetMode.HighQuality;
            //quality
            gDest.InterpolationMode = Drawing2D.InterpolationMode.High;
            //smooth
            gDest.SmoothingMode = Drawing2D.SmoothingMode.HighQuality;
            //composite
            gDest.CompositingQuality = Drawing2D.CompositingQuality.HighQuality;

            int oldWidth = imgSrc.Width;
            int oldHeight = imgSrc.Height;


            gDest.DrawImage(imgSrc, new Rectangle(0, 0, width, height), new Rectangle(0, 0, oldWidth, oldHeight), GraphicsUnit.Pixel);

            Imaging.ImageFormat fmt = imgSrc.RawFormat;
            // Picks the encoder whose FormatID equals the source format's Guid, or null when none
            // matches.
            Imaging.ImageCodecInfo myImageCodecInfo = Imaging.ImageCodecInfo.GetImageEncoders().SingleOrDefault(i => i.FormatID == fmt.Guid);
            Imaging.EncoderParameter myEncoderParameter = new Imaging.EncoderParameter(Imaging.Encoder.Quality, 100L);
            Imaging.EncoderParameters myEncoderParameters = new Imaging.EncoderParameters(1);
            myEncoderParameters.Param[0] = myEncoderParameter;

            // Image.FromFile keeps the source file locked until disposal, so disposing before
            // saving lets destPath be the same file as srcPath.
            imgSrc.Dispose();

            if (fmt.Equals(Imaging.ImageFormat.Gif))
            {
                // ToLower applies to the whole path, so C:\Out\A.GIF becomes c:\out\a.png.
                destPath = destPath.ToLower().Replace(".gif", ".png");
                bmpDest.Save(destPath, Imaging.ImageFormat.Png);
            }
            else if (myImageCodecInfo != null)
            {
                bmpDest.Save(destPath, myImageCodecInfo, myEncoderParameters);
            }
            else
            {
                bmpDest.Save(destPath, fmt);
            }

            imgSrc.Dispose();
            gDest.Dispose();
            bmpDest.Dispose();
        }
    }
}
