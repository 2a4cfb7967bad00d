/*
 * Loads startup state into ClientHelp and ConfigHelper before any server call is made.
 */
using System.Collections.Generic;
using System.IO;
using Elnonex.AutoPrint.Veltevik.Core.Entitys;

namespace FilePrintApp.Aop
{
    /// <summary>
    /// 启动时的初始化：登录窗口最先调用
    /// </summary>
    public class RunClass
    {
        /// <summary>
        /// 服务端API地址取自配置 BaseApiURI；读回 data.xml 中的下载记录；读取开机启动设置
        /// </summary>
        public static void Init()
        {
            // Has to run before any ClientHelp call with a relative path, because BaseUri starts
            // empty.
            ClientHelp.BaseUri = ConfigHelper.GetAppConfig("BaseApiURI");
            // data.xml is looked for in the current working directory rather than the program
            // folder, so starting from another folder finds no records.
            string sDataPath = Directory.GetCurrentDirectory() + "\\data.xml";
            if (File.Exists(sDataPath))
            {
                ConfigHelper.FileInfos = XmlSerializerHelper.XmlDeserialize<List<T_OssStoreFilesObject>>(sDataPath);
            }
            bool bOpenRun = false;
            // A missing or non-boolean OpenRun setting leaves the value false.
            bool.TryParse(ConfigHelper.GetAppConfig("OpenRun"), out bOpenRun);
            ConfigHelper.OpenRun = bOpenRun;
        }
    }
}
