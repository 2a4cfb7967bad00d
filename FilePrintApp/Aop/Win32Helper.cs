/*
 * Sets the Windows desktop wallpaper by writing its style to the current user's Desktop registry
 * key and then asking Windows to apply the image.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace FilePrintApp.Aop
{
    /// <summary>
    /// Windows 桌面壁纸
    /// </summary>
    public class Win32Helper
    {
        /// <summary>
        /// 壁纸显示方式，值为注册表 WallpaperStyle
        /// </summary>
        public enum Style
        {
            Stretch = 2,
            Fit = 6,
            Fill = 10
        }

        /// <summary>
        /// uAction 20 为设置壁纸，fuWinIni 3 为写入并通知
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);

        /// <summary>
        /// 按显示方式设置桌面壁纸
        /// </summary>
        public static void SetWallPaper(string sPath, Style style)
        {
            // The style is written first so that SystemParametersInfo picks it up when it applies
            // the image below.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop", true))
            {
                key.SetValue("WallpaperStyle", ((int)style).ToString());
                // 0 turns tiling off, so the WallpaperStyle value alone decides the layout.
                key.SetValue("TileWallpaper", "0");
            }
            SystemParametersInfo(20, 0, sPath, 3);
        }
    }
}
