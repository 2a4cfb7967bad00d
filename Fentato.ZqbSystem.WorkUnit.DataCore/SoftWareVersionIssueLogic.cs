/*
 * Publishes a software release: it can zip a release folder, uploads the folder's top-level files
 * to Aliyun OSS, then publishes a JSON description of those files on an MQTT topic for clients of
 * the same application. One shared instance holds all state, and Init must succeed first: it
 * fetches and decrypts the OSS settings from an HTTP API, connects the MQTT helper and stores the
 * release parameters that Issue reads later. Issue runs ZipFiles, UPGradeFilesUpLoad (which calls
 * UpLoadFile per file) and SendSoftWareUpdateMessage in that order, waiting on each task before
 * the next. Progress reaches a single registered handler as SoftIssueMessageProccessEvents whose
 * payload type depends on the message type.
 */
namespace Fentato.ZqbSystem.WorkUnit.DataCore
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Aliyun.OSS;
    using Newtonsoft.Json;
    using MQTTClient;
    using SharpCompress.Common;
    using SharpCompress.Writers;
    using System.IO;
    using System.Threading.Tasks;
    using Fentato.ZqbSystem.WorkUnit.DataCore.Helper;
    using Fentato.ZqbSystem.Core.VO;

    /// <summary>
    /// 软件版本发布逻辑类
    /// </summary>
    public class SoftWareVersionIssueLogic
    {
        //软件版本阳性步骤变量值
        private int iStep = 0;

        //配置
        private OssConfig _ossCfg;
        //Oss客户端对象
        private OssClient _ossClient;
        //MQtt连接ClientID
        private String _sClientID;
        //MQtt连接UserName
        private String _sUserName;
        //MQtt连接Password
        private String _sPassword;
        //MQtt连接CleanSession
        private Boolean _bCleanSession;
        //MQtt连接KeepAlive超时时间
        private UInt32 _nALiveTime;

        //发布的文件夹路径
        private string _IssueFilesPath = string.Empty;
        //发布文件的APP名称
        private string _sAppName = string.Empty;
        //发布文件的版本信息
        private string _sVersion = string.Empty;
        //发布文件的描述信息
        private string _sDescription = string.Empty;
        //发布更文件的升级类型
        private int _UpdateType = (int)EnumUpdateType.OnlyExeUpdate;
        //上传的文件集
        private List<UpdateFiles> _lstUpGradeFiles = new List<UpdateFiles>();

        //是否跟踪调式
        private static bool IsDebug = false;

        /// <summary>
        /// 消息处理事件
        /// </summary>
        protected event SoftIssueMessageProccessEventsHandler MessgeProccessEventHandlers;

        /// <summary>
        /// 用户自定义数据生命周期控制
        /// </summary>
        private object m_objUserData;

        /// <summary>
        /// 消息处理委托注册标记量
        /// </summary>
        private bool m_bMsgProccessRegistor;

        /// <summary>
        /// 初始化标记量
        /// </summary>
        private bool m_bInit;
        #region 单例
        /// <summary>
        /// Private, so callers reach the object only through GetInstance; iStep, the file list and
        /// the release settings are therefore shared by every caller.
        /// </summary>
        private SoftWareVersionIssueLogic()
        {
             
        }

        ~SoftWareVersionIssueLogic()
        {
             
        }

        /// <summary>
        /// Created by the static initializer, so GetInstance returns the same non-null object on
        /// every call.
        /// </summary>
        private static SoftWareVersionIssueLogic m_obj = new SoftWareVersionIssueLogic();

        /// <summary>
        /// 获取SoftWareVersionIssueLogic类单例对象实例
        /// </summary>
        /// <returns>SoftWareVersionIssueLogic类单例对象实例</returns>
        public static SoftWareVersionIssueLogic GetInstance()
        {
            return m_obj;
        }
        #endregion

        /// <summary>
        /// 注册消息处理事件
        /// </summary>
        /// <param name="objHandler">事件入口</param>
        /// <param name="objUserData">自定义用户数据</param>
        public void RegisterMessageProccessEvents(SoftIssueMessageProccessEventsHandler objHandler, Object objUserData)
        {
            // Only the first call takes effect, so at most one handler is attached through this
            // method and later handlers and user data are ignored; the stored user data is passed
            // as the sender argument of every progress event.
            if (!m_bMsgProccessRegistor)
            {
                MessgeProccessEventHandlers += objHandler;

                m_bMsgProccessRegistor = true;

                m_objUserData = objUserData;
            }
        }

        /// <summary>
        /// 初始化类，设置发行中心参数
        /// </summary>
        /// <param name="sAppName">应用名称</param>
        /// <param name="sVersion">应用版本</param>
        /// <param name="sDescription">版本信息</param>
        /// <param name="UpdateType">更新方式</param>
        /// <param name="sIssueFilesPath">文件路径</param>
        /// <param name="sBaseApiURI">基础API接口地址</param>
        /// <param name="sBroker">MQtt服务器IP地址</param>
        /// <param name="nPort">MQtt服务器端口</param>
        /// <param name="bSSL">MQtt是否使用SSL传输</param>
        /// <param name="nTlsvType">SSL通讯协议类型</param>
        /// <param name="nMQttType">MQTT通信协议类型</param>
        /// <param name="nDataType">传输数据类型</param>
        /// <param name="sClientID">与服务器通讯用的客户端ID，用于连接</param>
        /// <param name="sUserName">与服务器通讯用的用户名，用于连接</param>
        /// <param name="sPassword">与服务器通讯用的用户连接口令</param>
        /// <param name="bCleanSession">是否清除连接用户状态数据</param>
        /// <param name="nALiveTime">保持与MQtt服务器连接的时效，单位：秒</param>
        /// <param name="bDebug">是否跟踪调式</param>
        /// <param name="sMessage">操作信息</param>
        /// <returns>True 操作成功 False 操作失败</returns>
        public bool Init(string sAppName,string sVersion,string sDescription,int UpdateType,string sIssueFilesPath,String sBaseApiURI, string sBroker, Int32 nPort, Boolean bSSL, UInt32 nTlsvType, UInt32 nMQttType, Int32 nDataType,
                         String sClientID, String sUserName, String sPassword, Boolean bCleanSession, UInt32 nALiveTime, Boolean bDebug,  ref string sMessage)
        {
            try
            {
                #region 设置基本信息
                // A null or empty URI keeps whatever BaseUri ClientHelp already holds.
                if (!string.IsNullOrEmpty(sBaseApiURI))
                {
                    ClientHelp.BaseUri = sBaseApiURI;
                }
                #endregion

                #region 获取Oss对象存储配置
                // Blocks on Result until the POST completes; the Data field carries AES-encrypted
                // JSON that is decrypted and deserialized into OssConfig. A failed request, an
                // empty response or a payload that cannot be decrypted throws here, and the catch
                // turns that into false with message and stack trace.
                Task<string> t = ClientHelp.TryPostAsync("api/Base/GetOssStoreConfig", "");
                ApiResult<String> ResultApi = JsonHelper.ToObject<ApiResult<String>>(t.Result);
                _ossCfg = JsonHelper.ToObject<OssConfig>(AESHelper.Decrypt(ResultApi.Data));
                // Later steps depend on this config: UpLoadFile needs its bucket name and domain,
                // and Issue puts OssDomainName into the update message as the download address.
                if (_ossCfg != null)
                {
                    _ossClient = new OssClient(_ossCfg.EndPortAddress, _ossCfg.AccessKeyID, _ossCfg.AccessKeyScrect);
                    
                    if(_ossClient == null)
                    {
                        sMessage = "Oss客户端初始化失败";
                        return false;
                    }
                }
                else
                {
                    sMessage = "获取Oss配置失败";
                    return false;
                }

                #endregion

                // The casts narrow to 16 bits, so in an unchecked context large values wrap, for
                // example an nALiveTime of 70000 becomes 4464 in the Connect call below.
                Boolean bRet = MqttClientHelper<String>.GetInstance().Init(sBroker, nPort, bSSL, (UInt16)nTlsvType, (UInt16)nMQttType, (MqttContract.DataType)nDataType, ref sMessage);

                // Set before the MQTT result is checked, so the debug flag applies even when Init
                // returns false; it is static because the static OnMessageProccess callback reads
                // it.
                IsDebug = bDebug;

                if (bRet)
                {
                    // Routes the helper's acknowledgements and disconnect notices to
                    // OnMessageProccess, which only logs them when debugging is on.
                    MqttClientHelper<String>.GetInstance().RegisterMessageProccessEvents(new MqttContract.MessageProccessEventsHandler(OnMessageProccess), null);
                    bRet = MqttClientHelper<String>.GetInstance().Connect(sClientID, sUserName, sPassword, bCleanSession, (UInt16)nALiveTime, ref sMessage);

                    if (bRet)
                    {
                        // Connection settings are kept so SendSoftWareUpdateMessage can reconnect
                        // with the same session options. The release parameters are stored only
                        // after a successful connect; otherwise _IssueFilesPath keeps its previous
                        // value, empty on first use, and Issue then does nothing because
                        // Directory.Exists returns false for an empty path.
                        _sClientID = sClientID;
                        _sUserName = sUserName;
                        _sPassword = sPassword;
                        _nALiveTime = nALiveTime;
                        _bCleanSession = bCleanSession;

                        _IssueFilesPath = sIssueFilesPath;
                        _sAppName = sAppName;
                        _sVersion = sVersion;
                        _sDescription = sDescription;
                        _UpdateType = UpdateType;

                    }
                    else
                    {
                        
                        sMessage = "连接MQtt失败";
                    }
                }
                else
                {
                    sMessage = "初始MQtt失败";
                }

                // True only when the OSS config, MQTT init and connect all succeed; on an MQTT
                // failure sMessage is overwritten with a short fixed text.
                return bRet;
            }
            catch(Exception ex)
            {
                sMessage = ex.Message + ex.StackTrace;
                return false;
            }


        }
        /// <summary>
        /// 发布升级文件
        /// </summary>
        /// <param name="bZip">是否进行压缩</param>
        public void Issue(Boolean bZip)
        {

            // Reads the folder stored by Init; a missing folder ends the call with no event at
            // all, so a handler sees nothing.
            if (Directory.Exists(_IssueFilesPath))
            {
                string[] lstFileLists = System.IO.Directory.GetFiles(_IssueFilesPath);

                // iMax is the progress maximum, sent with TotalSteps as a boxed int. Zipping gives
                // 3: the zip step, the delete step and the upload of the single archive. Without
                // zipping it is the top-level file count plus one, for example 4 files give 5;
                // subdirectory files are not counted, matching what the upload sees.
                int iMax = 0;
                if (!bZip)
                {
                    iMax = lstFileLists.Length + 1;
                }
                else
                {
                    iMax = 3;
                }

                bool bIsOk = false;

                // Resets the shared counter so StepItem.Step values for this release start at 0
                // and increase by one per progress event.
                iStep = 0;
                if  (MessgeProccessEventHandlers != null)                                                                 //进度条开始提示
                {
                    SoftIssueMessageProccessEvents obj = new SoftIssueMessageProccessEvents(iMax, SoftIssueMessageProccessEvents.TotalSteps);
                    MessgeProccessEventHandlers(m_objUserData, obj);
                }
                bIsOk = true;
                if (bZip)                                                                               //是否进行压缩操作
                {
                    // Each stage runs on a pool task but is waited on at once, so Issue blocks its
                    // caller until the stage ends and the stages stay strictly ordered: zip,
                    // upload, message.
                    Task<Boolean> task = Task.Run(() =>
                    {
                        return ZipFiles();
                    });
                    task.Wait();
                    bIsOk = task.Result;
                    task.Dispose();
                }
                // When zipping or uploading fails, Issue adds no event of its own; those methods
                // already raised their Error or step events.
                if (bIsOk)
                {
                    Task<Boolean> taskUpload = Task.Run(() =>
                    {
                        return UPGradeFilesUpLoad();
                    });
                    taskUpload.Wait();

                    if (taskUpload.Result)
                    {
                        taskUpload.Dispose();
                        String sMessage = "";
                        Task<Boolean> taskMessage = Task.Run(() =>
                        {
                            // Files is the list filled by UPGradeFilesUpLoad, so the message
                            // carries the OSS key, URI, name and size of each uploaded file;
                            // UpdateType and the texts come from Init.
                            SoftWareVersionUpdate objSfwVerUdt = new SoftWareVersionUpdate() { Description = _sDescription, Version = _sVersion, DownLoadUrl = _ossCfg.OssDomainName, Files = _lstUpGradeFiles, UpdateType = _UpdateType };
                            return SendSoftWareUpdateMessage(objSfwVerUdt, ref sMessage);                                                     //2.上传升级消息
                        });

                        taskMessage.Wait();
                        if (taskMessage.Result)
                        {
                            taskMessage.Dispose();

                            // The completion payload is a plain string while progress payloads are
                            // StepItem objects, so handlers must choose the cast by GetMsgType.
                            if (MessgeProccessEventHandlers != null)
                            {
                                //进度条提示
                                SoftIssueMessageProccessEvents obj = new SoftIssueMessageProccessEvents("应用程序[" + _sAppName + "]版本[" + _sVersion + "]已经发布成功！", SoftIssueMessageProccessEvents.Compelete);
                                MessgeProccessEventHandlers(m_objUserData, obj);
                            }

                        }
                        else if (MessgeProccessEventHandlers != null)
                        {
                            //进度条提示
                            SoftIssueMessageProccessEvents obj = new SoftIssueMessageProccessEvents(sMessage, SoftIssueMessageProccessEvents.Error);
                            MessgeProccessEventHandlers(m_objUserData, obj);
                        }
                    }

                }

            }
        }


        /// <summary>
        /// 使用Zip压缩发布文件夹下的文件
        /// </summary>
        /// <returns>是否压缩成功</returns>
        private Boolean ZipFiles()
        {
            // Cleared here and again at the start of the upload, so the list only describes the
            // current release.
            _lstUpGradeFiles.Clear();
            String sBasePath = AppContext.BaseDirectory;

            try
            {
                // Both names carry the current time to the second. Building the archive under the
                // application's base directory keeps it out of the folder being compressed, so it
                // does not end up inside itself.
                String sUpFilePath = _IssueFilesPath + "\\" + _sAppName + "Update" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
                String sTempFilePath = sBasePath + "\\" + _sAppName + "Update" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";

                // The empty file is created and closed first; OpenWrite then opens that same file
                // for the archive stream.
                if (!File.Exists(sTempFilePath))
                {
                    using (File.Create(sTempFilePath))
                    {
                    }
                }

                using (FileStream zipStream = File.OpenWrite(sTempFilePath))
                {
                    using (IWriter writer = WriterFactory.Open(zipStream, ArchiveType.Zip, new WriterOptions(CompressionType.Deflate)))
                    {
                        // Recurses into subdirectories, while the deletion below and the later
                        // upload only look at top-level files.
                        writer.WriteAll(_IssueFilesPath, "*", SearchOption.AllDirectories);
                    }
                }

                if (MessgeProccessEventHandlers != null)
                {
                    //进度条提示
                    SoftIssueMessageProccessEvents obj = new SoftIssueMessageProccessEvents(new SoftIssueMessageProccessEvents.StepItem() { Message = "压缩文件夹[" + _IssueFilesPath + "]文件成功！", Step = iStep++ }, SoftIssueMessageProccessEvents.OnGoing);
                    MessgeProccessEventHandlers(m_objUserData, obj);
                }

                // Deletes each top-level file whose name does not occur inside the temp path,
                // which leaves the folder ready to receive the archive; subdirectories and their
                // files stay in place.
                string[] files = Directory.GetFiles(_IssueFilesPath);

                foreach (var item in files)
                {
                    FileInfo fileInfo = new FileInfo(item);
                    if (sTempFilePath.IndexOf(fileInfo.Name) == -1)
                    {
                        fileInfo.Delete();
                    }
                }

                // Copy then delete moves the archive into the release folder, where it is normally
                // the only top-level file and so the one file that UPGradeFilesUpLoad uploads.
                File.Copy(sTempFilePath, sUpFilePath);
                File.Delete(sTempFilePath);

                if (MessgeProccessEventHandlers != null)
                {
                    //进度条提示
                    SoftIssueMessageProccessEvents obj = new SoftIssueMessageProccessEvents(new SoftIssueMessageProccessEvents.StepItem() { Message = "删除文件夹[" + _IssueFilesPath + "]已压缩的文件成功！", Step = iStep++ }, SoftIssueMessageProccessEvents.OnGoing);
                    MessgeProccessEventHandlers(m_objUserData, obj);
                }

            }
            catch(Exception ex)
            {
                // Logs go to a logs folder under the base directory, one file per day.
                if (IsDebug)
                {
                    Log.WriteLog(sBasePath + "\\logs", "log" + System.DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "ZipFiles----Ex:" + ex.Message + ex.StackTrace);
                }
                if (MessgeProccessEventHandlers != null)
                {
                    //进度条提示
                    SoftIssueMessageProccessEvents obj = new SoftIssueMessageProccessEvents(ex.Message + ex.StackTrace, SoftIssueMessageProccessEvents.Error);
                    MessgeProccessEventHandlers(m_objUserData, obj);
                }
                // Depending on where the exception arose, the release folder may already have lost
                // its original top-level files.
                return false;
            }

            return true;
        }

        /// <summary>
        /// 将文件夹下所有更新文件上传到OSS服务上
        /// </summary>
        private Boolean UPGradeFilesUpLoad()
        {
            // Only top-level files are uploaded; a missing folder returns true with an empty list,
            // and Issue then publishes a message with no files.
            _lstUpGradeFiles.Clear();
            String sBasePath = AppContext.BaseDirectory;
            try
            {
                if (Directory.Exists(_IssueFilesPath))
                {
                    String[] sFilePaths = Directory.GetFiles(_IssueFilesPath);
                    String sMessage = string.Empty;
                    foreach (var sPath in sFilePaths)
                    {
                        UpdateFiles objfile = new UpdateFiles();
                        // The first failure clears the list and returns false, so no partial file
                        // list reaches the message; this code does not remove files already stored
                        // in OSS. When UpLoadFile failed by exception it has already raised an
                        // Error event, so the handler then also receives this failure step.
                        if (!UpLoadFile(sPath, ref objfile, ref sMessage))
                        {
                            if (IsDebug)
                            {
                                Log.WriteLog(sBasePath + "\\logs", "log" + System.DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "UPGradeFilesUpLoad----UpLoadFile:" + sMessage);
                            }
                            _lstUpGradeFiles.Clear();
                            if (MessgeProccessEventHandlers != null)
                            {
                                //进度条提示
                                SoftIssueMessageProccessEvents obj = new SoftIssueMessageProccessEvents(new SoftIssueMessageProccessEvents.StepItem() { Message = "上传文件[" + objfile.FileName + "]失败：" + sMessage, Step = iStep++ }, SoftIssueMessageProccessEvents.OnGoing);
                                MessgeProccessEventHandlers(m_objUserData, obj);
                            }
                            return false;
                        }
                        // Each success adds one entry and one progress step; for example three
                        // unzipped files produce steps 0, 1 and 2.
                        _lstUpGradeFiles.Add(objfile);
                        if (MessgeProccessEventHandlers != null) 
                        {
                            //进度条提示
                            SoftIssueMessageProccessEvents obj = new SoftIssueMessageProccessEvents(new SoftIssueMessageProccessEvents.StepItem() { Message = "上传文件[" + objfile.FileName + "]成功！", Step = iStep++ }, SoftIssueMessageProccessEvents.OnGoing);
                            MessgeProccessEventHandlers(m_objUserData, obj);
                        }
                    }
                
                }
                return true;

            }
            catch (Exception ex)
            {
                if (IsDebug)
                {
                    Log.WriteLog(sBasePath + "\\logs", "log" + System.DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "UPGradeFilesUpLoad----Ex:" + ex.Message + ex.StackTrace);
                }
                if (MessgeProccessEventHandlers != null)
                {
                    //进度条提示
                    SoftIssueMessageProccessEvents obj = new SoftIssueMessageProccessEvents(ex.Message + ex.StackTrace, SoftIssueMessageProccessEvents.Error);
                    MessgeProccessEventHandlers(m_objUserData, obj);
                }
                return false;
            }



        }

        /// <summary>
        /// 上传本地文件到OSS服务器上
        /// </summary>
        /// <param name="sFilePath">文件路径</param>
        /// <param name="objUpdateFile">升级文件对象</param>
        /// <param name="sMessage">操作信息</param>
        /// <returns>True 操作成功 False 操作失败</returns>
        private Boolean UpLoadFile(string sFilePath, ref UpdateFiles objUpdateFile, ref string sMessage)
        {
            FileInfo fileInfo = null;
            
            try
            {
                // A missing file or an OSS client that Init never created fails with a message and
                // raises no event, unlike the exception path below.
                if (!File.Exists(sFilePath))
                {
                    sMessage = "文件不存在";
                    return false;
                }

                if (_ossClient == null)
                {
                    sMessage = "Oss存储客户端对象为空";
                    return false;
                }

                fileInfo = new FileInfo(sFilePath);

                string sFileName = fileInfo.Name;                             //文件名称
                // The GUID in "N" format is 32 hex digits without hyphens, appended directly to
                // the file name, so uploading app.exe twice yields two different keys that both
                // begin with app.exe.
                string sKeyName = sFileName + Guid.NewGuid().ToString("N");   //OSS Key名称

                // Uploads the local file under that key in the configured bucket; an SDK failure
                // throws and is handled by the catch below.
                _ossClient.PutObject(_ossCfg.OssFileBucketName, sKeyName, sFilePath);

                objUpdateFile.FileSize = fileInfo.Length;
                objUpdateFile.FileName = sFileName;
                objUpdateFile.OssKeyName = sKeyName;
                // The URI uses the escaped key, so a space in the file name becomes %20, while
                // OssKeyName keeps the unescaped key.
                objUpdateFile.OssFileURI = _ossCfg.OssDomainName + "/" + Uri.EscapeDataString(objUpdateFile.OssKeyName);

            }
            catch (Exception ex)
            {
                // Raises its own Error event and also returns the text, so the caller reports the
                // same failure a second time.
                if  (MessgeProccessEventHandlers != null)
                {
                    //进度条提示
                    SoftIssueMessageProccessEvents obj = new SoftIssueMessageProccessEvents(ex.Message + ex.StackTrace, SoftIssueMessageProccessEvents.Error);
                    MessgeProccessEventHandlers(m_objUserData, obj);
                }
                sMessage = ex.Message + ex.StackTrace;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 发送软件升级消息
        /// </summary>
        /// <param name="objSfwVerUdt">软件升级对象</param>
        /// <param name="sMessage">操作信息</param>
        /// <returns>True 操作成功 False 操作失败</returns>
        public Boolean SendSoftWareUpdateMessage(SoftWareVersionUpdate objSfwVerUdt,ref string sMessage)
        {
            String sBasePath = AppContext.BaseDirectory;
            Boolean bRet = false;
            //如果已经断开连接 
            if (!MqttClientHelper<String>.GetInstance().IsConnected)
            {
                //重连服务器
                bRet = MqttClientHelper<String>.GetInstance().Connect(_sClientID, _sUserName, _sPassword, _bCleanSession, (UInt16)_nALiveTime, ref sMessage);
                // When the helper reports a lost connection, reconnects with the settings saved by
                // Init; a failed reconnect returns false with the helper's text in sMessage and
                // raises no event.
                if (!bRet)
                {
                    return false;
                }

            }
            try
            {
                //发布升级文件成功后发布消息信息----发布的Topic由系统名称与更新文件压缩集组成，由相同系统升级的客户接收。
                // Clients subscribe per application: the topic ends in the app name followed by
                // ".Update".
                String sTopic = "NorraRio/SoftWareVersion/" + _sAppName + ".Update";

                // Serialized with Json.NET defaults, so the property names of
                // SoftWareVersionUpdate become the JSON keys that receiving clients read.
                String sJson = JsonConvert.SerializeObject(objSfwVerUdt);
                UInt16 nMessageID = 0;
                // The helper fills nMessageID; debug logging prints it here and the PUBACK case of
                // OnMessageProccess prints message IDs too, which lets the two log lines be
                // paired.
                bRet = MqttClientHelper<String>.GetInstance().PublishTopic<String>(sTopic, sJson, ref nMessageID, ref sMessage);
                if (bRet && IsDebug)
                {
                    Log.WriteLog(sBasePath + "\\logs", "log" + System.DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "SendSoftWareUpdateMessage----Publish MsgID:" + nMessageID.ToString());
                }

            }
            catch (Exception ex)
            {
                if (MessgeProccessEventHandlers != null)
                {
                    //进度条提示
                    SoftIssueMessageProccessEvents obj = new SoftIssueMessageProccessEvents(ex.Message + ex.StackTrace, SoftIssueMessageProccessEvents.Error);
                    MessgeProccessEventHandlers(m_objUserData, obj);
                }
                // Unlike the other catch blocks, only the message text is returned, without the
                // stack trace; the event carries both.
                sMessage = ex.Message;
                return false;
            }

            // A false result from PublishTopic passes through with the helper's sMessage and no
            // event here; Issue then reports that text as an Error.
            return bRet;
        }

        /// <summary>
        /// MQtt消息处理统一入口
        /// </summary>
        /// <param name="sender">传感器对象</param>
        /// <param name="e">消息对象</param>
        private static void OnMessageProccess(Object sender, MqttContract.MessageProccessEvents e)
        {
            String sBasePath = AppContext.BaseDirectory;
            // Each case casts GetMsgObject to the payload of its message kind: PublishResult for
            // PUBACK and a UInt16 message ID for SUBACK. RECVMSG and any type not listed fall
            // through with no action.
            UInt32 nType = e.GetMsgType();
            switch (nType)
            {
                case MqttContract.MessageProccessEvents.PUBACK:
                    {
                        MqttContract.PublishResult objResult = (MqttContract.PublishResult)e.GetMsgObject();

                        if (IsDebug)
                        {
                            Log.WriteLog(sBasePath + "\\logs", "log" + System.DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "MessageProccessEvents.PUBACK----MsgID:" + objResult.MessageID.ToString() + " result:" + objResult.Successed.ToString());
                        }
                        break;
                    }
                case MqttContract.MessageProccessEvents.SUBACK:
                    {
                        UInt16 nMessageID = (UInt16)e.GetMsgObject();
                        if (IsDebug)
                        {
                            Log.WriteLog(sBasePath + "\\logs", "log" + System.DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "MessageProccessEvents.SUBACK----MsgID:" + nMessageID.ToString());
                        }
                        break;
                    }
                case MqttContract.MessageProccessEvents.RECVMSG:
                    {
                        break;
                    }
                case MqttContract.MessageProccessEvents.DISCONNECTED:
                    {
                        if (IsDebug)
                        {
                            Log.WriteLog(sBasePath + "\\logs", "log" + System.DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "MessageProccessEvents.DISCONNECTED---断开与Broker服务的连接");
                        }
                        break;
                    }
            }
        }
    }
}
