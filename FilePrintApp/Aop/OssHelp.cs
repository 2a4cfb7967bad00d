/*
 * Links the client to object storage and to topic subscriptions on the server. LoadOssParm must
 * run first: it fetches the storage endpoint, key pair and bucket from the server into static
 * fields. OssDownFile then uses those fields to stream one object into the download folder, under
 * a local name that DownFileName can build. Subscribe connects over MQTT for the user's
 * organization and makes sure the upload and delete topics are registered, asking the server
 * whether each is already valid before adding it. Down raises a static event so that subscribed
 * listeners are notified.
 */
using Aliyun.OSS;
using LogTools;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Elnonex.AutoPrint.Veltevik.Core;
using Elnonex.AutoPrint.Veltevik.Core.Entitys;
using Elnonex.AutoPrint.Veltevik.Core.VO;

namespace FilePrintApp.Aop
{
    /// <summary>
    /// All members are static, so the four storage settings and SubscribeEnabled are process-wide
    /// state; LoadOssParm replaces the settings together and every OssDownFile call reads them.
    /// </summary>
    public class OssHelp
    {
        /// <summary>
        /// OSSAccessKeyID
        /// </summary>
        public static string AccessKeyID = "";
        /// <summary>
        ///  OSSAccessKeyScrect
        /// </summary>
        public static string AccessKeyScrect = "";
        /// <summary>
        /// OSSBucketName
        /// </summary>
        public static string OssFileBucketName = "";
        /// <summary>
        /// OSS EndPort
        /// </summary>
        public static string EndPortAddress = "";

        /// <summary>
        /// 订阅开关
        /// </summary>
        public static bool SubscribeEnabled = true;
        /// <summary>
        /// 加载配置
        /// </summary>
        /// <returns></returns>
        public static bool LoadOssParm()
        {
            string url = "api/Base/GetOssStoreConfig";
            // The call blocks until the post completes and sends an empty token.
            var content = ClientHelp.TryPostAsync(url, "", "").Result;
            ApiResult<string> mc = JsonHelper.ToObject<ApiResult<string>>(content);
            // On an unparsable reply, a non-zero code or empty data the four settings keep their
            // previous values and the method returns false.
            if (mc != null && mc.Code == 0 && !string.IsNullOrEmpty(mc.Data))
            {
                // The payload is AES-encrypted JSON; it is decrypted, mapped onto OssConfig, and
                // copied field by field into the static settings.
                string sData = AESHelper.Decrypt(mc.Data);
                var obj = JsonConvert.DeserializeObject<OssConfig>(sData);
                AccessKeyID = obj.AccessKeyID;
                AccessKeyScrect = obj.AccessKeyScrect;
                OssFileBucketName = obj.OssFileBucketName;
                EndPortAddress = obj.EndPortAddress;
                return true;
            }
            return false;
        }
       
        /// <summary>
        /// 保存在本地的文件名
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string DownFileName(T_OssStoreFilesObject obj)
        {
            // Builds "key#timestamp#fileName" with the upload time as 14 digits, so the same file
            // name uploaded under different keys or at different times maps to distinct local
            // files.
            return string.Format("{0}#{1}#{2}", obj.OssFileObjectKey, obj.UploadTime.ToString("yyyyMMddhhmmss"), obj.FileName);
        }

        /// <summary>
        /// 下载本地
        /// </summary>
        /// <param name="OssFileObjectKey"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool OssDownFile(string OssFileObjectKey, string fileName)
        {
            try
            {
                // baseDir is the download folder as an absolute path ending in exactly one
                // separator, so the prefix test below cannot match a sibling folder such as
                // Downloads2 against Downloads.
                string baseDir = Path.GetFullPath(ConfigHelper.DownloadPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(ConfigHelper.DownloadPath + @"\" + fileName);
                // A fileName that resolves outside the folder, for example "..\x.pdf", fails this
                // prefix test and is rejected with a log entry before any storage request is made.
                if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Error(string.Format("[{0}]下载失败!Key[{1}]", fileName, OssFileObjectKey));
                    return false;
                }
                // The client is built from whatever settings LoadOssParm last stored; errors from
                // GetObject, like file errors, fall to the catch and return false.
                OssClient client = new OssClient(EndPortAddress, AccessKeyID, AccessKeyScrect);
                if (client != null)
                {
                    using (var result = client.GetObject(OssFileBucketName, OssFileObjectKey).Content)
                    {
                        byte[] buffer = new byte[1024];
                        // The folder is created just before writing, so a missing download folder
                        // is not an error.
                        if (!System.IO.Directory.Exists(ConfigHelper.DownloadPath))
                        {
                            System.IO.Directory.CreateDirectory(ConfigHelper.DownloadPath);
                        }
                        // Create truncates an existing file first; the stream is closed even when a
                        // read fails midway.
                        using FileStream fs = System.IO.File.Open(fullPath, FileMode.Create);
                        int i = 0;
                        // The object stream is copied in 1024-byte chunks until Read returns 0 at
                        // its end.
                        while ((i = result.Read(buffer, 0, 1024)) != 0)
                        {
                            fs.Write(buffer, 0, i);
                        }
                        fs.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("[{0}]下载失败!Key[{1}]", fileName, OssFileObjectKey));
                Logger.Error(ex);
                return false;
            }
            return true;
        }

        
        /// <summary>
        /// 订阅逻辑 暂时不管其他的，先订阅上传，下载
        /// </summary>
        public static void Subscribe(CurrentUser user, int nTimes = 3)
        {
            // SubscribeEnabled set to false turns subscription off entirely.
            if (!SubscribeEnabled)
            {
                return;
            }
            // A user without an organization id gets no connection; the client id is "PC_" plus
            // that id, the same id used when registering topics.
            if (!string.IsNullOrEmpty(user.OrgInfoId))
            {
                if (SoftUpdate.MqttConnect("PC_" + user.OrgInfoId))
                {
                    SubscribeAll(user);
                }
                else if (nTimes > 1)
                {
                    
                    // A failed connect calls this method again, nTimes connects in all; then it
                    // returns without subscribing (MqttConnect logs the failure).
                    Subscribe(user, nTimes - 1);
                }
            }
            
        }

       
        /// <summary>
        /// 订阅服务
        /// </summary>
        /// <param name="user"></param>
        private static void SubscribeAll(CurrentUser user, int nTimes = 3)
        {
            // A failure restarts from the upload topic, at most nTimes rounds deep, so the method
            // returns even when a topic keeps failing.
            if (!SubscribeUpLoad(user) && nTimes > 1)
            {
                SubscribeAll(user, nTimes - 1);
            }
            if (!SubscribeDelete(user) && nTimes > 1)
            {
                SubscribeAll(user, nTimes - 1);
            }
        }
        /// <summary>
        /// 上传刷新
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        private static bool SubscribeUpLoad(CurrentUser user)
        {
            string message = string.Empty;
            string sClientID = "PC_" + user.OrgInfoId;
            // For OrgInfoId "ab-12" the topic is "Orgab12/OSSFile.UpLoad": hyphens are removed and
            // everything else is kept.
            string sTopicsName = "Org" + user.OrgInfoId.Replace("-", "") + "/" + "OSSFile.UpLoad";
            // A topic the server already reports as valid counts as success, with no further call.
            if (!IsSubscribeVaild(sTopicsName, ref message))
            {
                // SoftUpdate receives the topic by ref, so it can change it; if the topic comes
                // back empty, the method returns false without registering.
                SoftUpdate.OnWJSCMessageProccess(user.OrgInfoId, ref sTopicsName);
            }
            else
            {
                return true;
            }
            if (!string.IsNullOrEmpty(sTopicsName))
            {
                string sResult = AddSubscribe(sTopicsName, sClientID, ref message);
                // Registration counts as successful only when the server returns non-empty data.
                return !string.IsNullOrEmpty(sResult);
            }
            return false;
        }
        /// <summary>
        /// 删除刷新
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        private static bool SubscribeDelete(CurrentUser user)
        {
            string message = string.Empty;
            string sClientID = "PC_" + user.OrgInfoId;
            // Built as in SubscribeUpLoad, but with the OSSFile.Delete suffix and with
            // SoftUpdate.OnDeleteMessageProccess handling the topic.
            string sTopicsName = "Org" + user.OrgInfoId.Replace("-", "") + "/" + "OSSFile.Delete";
            if (!IsSubscribeVaild(sTopicsName, ref message))
            {
                SoftUpdate.OnDeleteMessageProccess(user.OrgInfoId, ref sTopicsName);
            }else
            {
                return true;
            }
            if (!string.IsNullOrEmpty(sTopicsName))
            {
               string sResult=  AddSubscribe(sTopicsName, sClientID, ref message);
                return !string.IsNullOrEmpty(sResult);
            }
            return false;
        }

        
    

        /// <summary>
        /// 检查服务状态
        /// </summary>
        /// <param name="sTopicsName"></param>
        /// <param name="sMessage"></param>
        /// <returns></returns>
        private static bool IsSubscribeVaild(string sTopicsName, ref string sMessage)
        {
            string url = "api/T_Topic_SubStatusRecords/IsTopicSubscribedVaild";
            T_Topic_SubStatusRecords record = new T_Topic_SubStatusRecords() { TopicName = sTopicsName };
            // The check is posted with the stored token and blocks until the reply arrives.
            var content = ClientHelp.TryPostAsync(url, record, ConfigHelper.Token).Result;
            ApiResult<bool> mc = JsonHelper.ToObject<ApiResult<bool>>(content);
            // An unparsable reply or a non-zero code yields false with the server message, the same
            // as an unsubscribed topic.
            if (mc != null && mc.Code == 0)
            {
                sMessage = string.Empty;
                return mc.Data;
            }
            // With an unparsable reply mc is null, so the message is set to null rather than to
            // text.
            sMessage = mc?.Message;
            return false;
        }
        /// <summary>
        /// 订阅服务追加
        /// </summary>
        /// <param name="sTopicsName"></param>
        /// <param name="sMessage"></param>
        /// <returns></returns>
        private static string AddSubscribe(string  sTopicsName,string sClientID, ref string sMessage)
        {
            // Registers the topic and client id under the stored token; the data string returned
            // is the success signal for callers.
            string url = "api/T_Topic_SubStatusRecords/Add";
            T_Topic_SubStatusRecords record = new T_Topic_SubStatusRecords() { TopicName = sTopicsName,ClientID= sClientID };
            var content = ClientHelp.TryPostAsync(url, record, ConfigHelper.Token).Result;
            ApiResult<string> mc = JsonHelper.ToObject<ApiResult<string>>(content);
            if (mc != null && mc.Code == 0)
            {
                sMessage = string.Empty;
                return mc.Data;
            }
            sMessage = mc?.Message;
            // Failure returns an empty string, which callers treat as not registered.
            return string.Empty;
        }

        #region  通知下载窗口
        public static event             EventHandler        DownHandler;
        /// <summary>
        /// 推送显示
        /// </summary>
        public static void Down()
        {
            // With no subscribers the call does nothing; subscribers receive null for both the
            // sender and the event arguments.
            if (DownHandler!=null)
            {
                DownHandler.Invoke(null, null);
            }
        }

        #endregion
    }
}
