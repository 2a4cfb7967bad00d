/*
 * Edits the download service's JSON settings file in place; the file's path is read from the
 * WorkServiceSettings app setting.
 */
using System;
using System.IO;
using System.Text;
using LogTools;
using Newtonsoft.Json.Linq;

namespace FilePrintApp.Aop
{
    /// <summary>
    /// 自动下载服务的设置（配置 WorkServiceSettings 指向其 appsettings.json）
    /// </summary>
    public class Cmd
    {
        /// <summary>
        /// 非空的机构编号写入 OrgIDBase64（UTF-8 后 Base64），非空的下载文件夹写入 SaveFileRootPath；成功返回空文本，否则返回错误信息
        /// </summary>
        public static string UpLoad(string sOrgID, string sPath)
        {
            try
            {
                string sSettingsPath = ConfigHelper.GetAppConfig("WorkServiceSettings");
                // JObject keeps every other key as it was read, so only the two named keys can
                // change.
                JObject settings = JObject.Parse(File.ReadAllText(sSettingsPath));
                if (!string.IsNullOrEmpty(sOrgID))
                {
                    // For example, "abc" is stored as "YWJj".
                    settings["OrgIDBase64"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(sOrgID));
                }
                if (!string.IsNullOrEmpty(sPath))
                {
                    settings["SaveFileRootPath"] = sPath;
                }
                // The file is written only after every earlier step succeeded, so a missing file
                // or bad JSON leaves it untouched; the error is logged and returned as text.
                File.WriteAllText(sSettingsPath, settings.ToString());
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return "下载服务设置失败：" + ex.Message;
            }
            return string.Empty;
        }
    }
}
