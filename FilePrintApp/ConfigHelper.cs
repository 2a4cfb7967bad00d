/*
 * Holds process-wide static settings and shared state, and wraps reads and writes of the
 * executable's .config file. Each write opens the exe configuration, removes any existing entry
 * and adds the new one. It then saves and refreshes the section, so later ConfigurationManager
 * reads see the change. DesktopImageSize builds on these: its first read loads the ImageSize
 * setting or falls back to the primary screen size, then writes the value back. Lock, FileInfos,
 * Token and User are static members shared by every caller.
 */
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Windows;
using FilePrintApp.Aop;
using Elnonex.AutoPrint.Veltevik.Core;
using Elnonex.AutoPrint.Veltevik.Core.Entitys;
using Elnonex.AutoPrint.Veltevik.Core.VO;

namespace FilePrintApp
{
    public class ConfigHelper
    {
        /// <summary>
        /// 下载的文件位置
        /// </summary>
        public static string DownloadPath { get; set; } = Directory.Exists("d:\\") ? "d:\\download" : Directory.GetCurrentDirectory() + "\\download";

        //用于获取缓存的图片
        static string mDownLoadImage = Directory.GetCurrentDirectory() + "\\Temp";
        /// <summary>
        /// The folder is created on any read where it is missing, so callers always get an existing
        /// Temp folder under the current working directory.
        /// </summary>
        public static string DownLoadImage
        {
            get
            {
                if (!Directory.Exists(mDownLoadImage))
                {
                    Directory.CreateDirectory(mDownLoadImage);
                }
                return mDownLoadImage;
            }

        }
        /// <summary>
        /// Reading DownLoadImage here creates the Temp folder during static initialization. This
        /// works only because mDownLoadImage is declared, and so initialized, above this line.
        /// </summary>
        public static string DesktopImage { get; set; } = Path.Combine(DownLoadImage, "Desktop.jpeg");

        public static string HelperLink { get; set; } = "http://www.print-help.example/veltevik/help.html#dlsm";

        public static bool OpenRun { get; set; } = false;


        /*临时赋值永久登录的token信息*/
        public static string Token { get; set; }
        public static CurrentUser User { get; set; }


        /// <summary>
        /// Null until the first DesktopImageSize read; after that the same instance is returned for
        /// the rest of the process.
        /// </summary>
        static ImageSize mImageSize;
        /// <summary>
        /// 缓存图片尺寸
        /// </summary>
        public static ImageSize DesktopImageSize
        {
            get
            {
                if (mImageSize == null)
                {
                    string tempImageSize = GetAppConfig("ImageSize");
                    if (!string.IsNullOrEmpty(tempImageSize))
                    {
                        mImageSize = tempImageSize.ToObject<ImageSize>();
                    }
                    else
                    {
                        // For example, a 1920x1080 primary screen gives Width 1920 and Height
                        // 1080; WPF reports these in device-independent units, truncated by the
                        // int cast.
                        mImageSize = new ImageSize() { Width = (int)SystemParameters.PrimaryScreenWidth, Height = (int)SystemParameters.PrimaryScreenHeight };
                    }
                    // Runs on both branches, so even a value just read from the config is written
                    // back once per process.
                    UpdateAppConfig("ImageSize", mImageSize.Encode());
                }
                return mImageSize;

            }

        }
        public static string WXQr = "";
        public static string DDQr = "";
        public static string DesktopNotes{ get; set; }
        /// <summary>
        /// A shared object for callers to lock on; ConfigHelper itself never locks it.
        /// </summary>
        public static object Lock { get; set; } = new object();
        public static List<T_OssStoreFilesObject> FileInfos { get; set; } = new List<T_OssStoreFilesObject>();
        /// <summary>
        /// 获取连接字符串
        /// </summary>
        /// <param name="connectionName"></param>
        /// <returns></returns>
        public static string GetConnectionStringsConfig(string connectionName)
        {
            if (ConfigurationManager.ConnectionStrings[connectionName] != null)
                return ConfigurationManager.ConnectionStrings[connectionName].ConnectionString;
            // A missing name yields an empty string rather than null.
            return "";
        }
        /// <summary>
        /// 更新连接字符串
        /// </summary>
        /// <param name="newName"></param>
        /// <param name="newConString"></param>
        /// <param name="newProviderName"></param>
        public static void UpdateConnectionStringsConfig(string newName, string newConString, string newProviderName)
        {
            // Existence is checked against the cached ConfigurationManager view, while the removal
            // acts on the freshly opened Configuration object.
            bool isModified = false;
            //记录该连接串是否已经存在
            //如果要更改的连接串已经存在
            if (ConfigurationManager.ConnectionStrings[newName] != null)
            {
                isModified = true;
            }
            //新建一个连接字符串实例
            ConnectionStringSettings mySettings = new ConnectionStringSettings(newName, newConString, newProviderName);
            // 打开可执行的配置文件*.exe.config
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // 如果连接串已存在，首先删除它
            if (isModified)
            {
                config.ConnectionStrings.ConnectionStrings.Remove(newName);
            }
            // 将新的连接串添加到配置文件中.
            config.ConnectionStrings.ConnectionStrings.Add(mySettings);
            // 保存对配置文件所作的更改
            config.Save(ConfigurationSaveMode.Modified);
            // 强制重新载入配置文件的ConnectionStrings配置节
            ConfigurationManager.RefreshSection("connectionStrings");
        }
        /// <summary>
        /// 获取配置信息
        /// </summary>
        /// <param name="strKey"></param>
        /// <returns></returns>
        public static string GetAppConfig(string strKey)
        {
            // Scanning the keys returns "" for a missing key instead of the indexer's null. The ==
            // match is case-sensitive, so a key differing only in case is treated as missing.
            foreach (var key in ConfigurationManager.AppSettings)
            {
                if ((string)key == strKey)
                {
                    return ConfigurationManager.AppSettings[strKey];
                }
            }
            return "";
        }
        /// <summary>
        /// 更新配置信息
        /// </summary>
        /// <param name="newKey"></param>
        /// <param name="newValue"></param>
        public static void UpdateAppConfig(string newKey, string newValue)
        {
            bool isModified = false;
            // The loop does not stop at a match; isModified only records whether newKey is
            // present.
            foreach (string key in ConfigurationManager.AppSettings)
            {
                if (key == newKey)
                {
                    isModified = true;
                }
            }

            // Open App.Config of executable
            System.Configuration.Configuration config =
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            // You need to remove the old settings object before you can replace it
            if (isModified)
            {
                config.AppSettings.Settings.Remove(newKey);
            }
            // Add an Application Setting.
            config.AppSettings.Settings.Add(newKey, newValue);

            // Save the changes in App.config file.
            config.Save(ConfigurationSaveMode.Modified);

            // Force a reload of a changed section.
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
