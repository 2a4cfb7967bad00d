/*
 * Loads PNG images embedded in the assembly by name and gives each caller a fresh bitmap that it
 * has to dispose.
 */
using System.Drawing;
using System.IO;

namespace FilePrintApp.Properties
{
    /// <summary>
    /// 内嵌的图片资源（Resources 文件夹下的 png），每次读取返回新的图片
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Logo
        {
            get { return GetBitmap("Logo"); }
        }

        internal static Bitmap bg
        {
            get { return GetBitmap("bg"); }
        }

        internal static Bitmap WX
        {
            get { return GetBitmap("WX"); }
        }

        internal static Bitmap DD
        {
            get { return GetBitmap("DD"); }
        }

        private static Bitmap GetBitmap(string sName)
        {
            // Resource names join the namespace, folder and file, so Logo maps to
            // "FilePrintApp.Resources.Logo.png"; a missing resource gives a null stream, and
            // FromStream throws on it.
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("FilePrintApp.Resources." + sName + ".png"))
            using (Image image = Image.FromStream(stream))
            {
                // Copying into a new Bitmap frees the result from the stream, which GDI+ otherwise
                // needs open for the image's whole life, so both can be disposed here.
                return new Bitmap(image);
            }
        }
    }
}
