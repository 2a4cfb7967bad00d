/*
 * Runs an in-place software update driven by command-line arguments. Init parses a JSON update
 * description and local paths, fetches an encrypted storage configuration from a web API, and
 * builds an Aliyun OSS client from it. VersionUpdate then runs its stages one after another: it
 * downloads every listed file from OSS into the download directory and extracts .zip, .rar and .7z
 * archives there. Next it either launches an installer, or copies the directory into the
 * application directory and optionally restarts the app, and it finally deletes the top-level
 * files in the download directory. Each stage runs on a pool thread that the caller waits on, and
 * a failed download, extraction, install or copy ends the run with false. Progress and errors go
 * to the single handler registered through RegisterMessageProccessEvents, and failures are also
 * written to a daily debug log when IsDebug is set.
 */
using Aliyun.OSS;
using Aliyun.OSS.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Fentato.ZqbSystem.Core.VO;
using Fentato.ZqbSystem.WorkUnit.DataCore.Helper;
using SharpCompress.Archives;
using SharpCompress.Archives.Rar;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace Fentato.ZqbSystem.WorkUnit.DataCore
{
    /// <summary>
    /// One shared updater whose fields are set by Init and read by every later stage, so any caller
    /// of GetInstance sees and changes the same state.
    /// </summary>
    public class SoftWareVersionUpdateLogic
    {
        #region 单例
        /// <summary>
        /// Created once when the type is first used; the private constructor leaves GetInstance as
        /// the only way to reach it, so all callers share one registered handler and one set of
        /// paths.
        /// </summary>
        private static SoftWareVersionUpdateLogic m_obj = new SoftWareVersionUpdateLogic();

        private SoftWareVersionUpdateLogic()
        {

        }
        ~SoftWareVersionUpdateLogic()
        {
        }

        /// <summary>
        /// There is no reset, so fields that a later Init does not assign, such as _AppDirPath for
        /// a non-OnlyExeUpdate run, keep the values from an earlier Init.
        /// </summary>
        public static SoftWareVersionUpdateLogic GetInstance()
        {
            return m_obj;
        }
        #endregion
        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 安装应用程序名
        /// </summary>
        private string _InstallName = string.Empty;
        /// <summary>
        /// 应用程序名称
        /// </summary>
        private string _AppName = string.Empty;
        /// <summary>
        /// 应用程序安装目录名
        /// </summary>
        private string _AppDirPath = string.Empty;
        /// <summary>
        /// 升级文件下载路径
        /// </summary>
        private string _UpdateDownLoadDirPath = string.Empty;

        #region Oss下载参数
        /// <summary>
        /// Decides whether VersionUpdate restarts the application after a successful OnlyExeUpdate
        /// copy; Init sets it from bRun, which defaults to true.
        /// </summary>
        private bool _Run;

        /// <summary>
        /// Read only by the missing-object message in DownloadFiles; the download loop there
        /// declares its own local counter with the same name.
        /// </summary>
        private int iStep;

        /// <summary>
        /// Parsed from the first command-line argument; VersionUpdate reads its UpdateType, Files
        /// and Version, and a successful download replaces Files with entries whose FileName holds
        /// the full local path.
        /// </summary>
        private SoftWareVersionUpdate _objSftVersionUpdateParam;

        /// <summary>
        /// Decrypted storage settings (endpoint, access key fields, bucket name) from the server;
        /// it stays null until Init receives them, and VersionUpdate refuses to run while it is
        /// null.
        /// </summary>
        private OssConfig _ossCfg;

        /// <summary>
        /// Built by Init; VersionUpdate builds a new one from _ossCfg only when this is still null.
        /// </summary>
        private OssClient _ossClient;
        #endregion

        /// <summary>
        /// Passed back as the first argument of every handler call; it is stored together with the
        /// first registered handler.
        /// </summary>
        private object m_objUserData;

        /// <summary>
        /// Guards RegisterMessageProccessEvents so that only the first handler and its user data
        /// are ever kept.
        /// </summary>
        private bool m_bMsgProccessRegistor;

        private bool m_bInit;
        /// <summary>
        /// 显示调试信息
        /// </summary>
        private bool IsDebug = true;
        /// <summary>
        /// 初始化参数
        /// </summary>
        /// <param name="arrArgs">0=JSON字符串参数,1=应用程序名，2为安装文件名，3为升级文件名存放目录，可选的运行时需要加上4=应用程序目名</param>
        /// <param name="sMessage">返回错误信息</param>
        /// <param name="IsDebug">是否显示调试信息</param>
        /// <returns>返回初始化结果</returns>
        public bool Init(string[] arrArgs, string sBaseApiURI, bool IsDebug,  ref string sMessage, bool bRun = true)
        {
            // Any exception below, including a null arrArgs, a failed API call or an unparsable
            // response, is caught and returned as false, with the message and stack trace in
            // sMessage.
            try
            {
                // Four arguments are required: the update JSON, the app name, the installer name
                // and the download directory. The application directory is a fifth argument, and
                // it is checked only for OnlyExeUpdate.
                if (arrArgs.Length < 4)
                {
                    sMessage = "命令行少了输入参数";
                    return false;
                }
                _objSftVersionUpdateParam = JsonHelper.ToObject<SoftWareVersionUpdate>(arrArgs[0]);
                // A null parse result ends Init before any name or path is stored, so those fields
                // keep their earlier values.
                if (_objSftVersionUpdateParam == null)
                {
                    sMessage = "命令行输入应用程序版本升级参数少了";
                    return false;
                }
                // Description is copied from the parsed JSON so that callers can show it without
                // reading the update parameters.
                Description = _objSftVersionUpdateParam.Description;
                _AppName = arrArgs[1];
                _InstallName = arrArgs[2];
                _UpdateDownLoadDirPath = arrArgs[3];
                _Run = bRun;
                
                // Collapses doubled backslashes and strips quote characters; an argument written
                // as "D:\\Upd\\" with its quotes becomes D:\Upd\.
                _UpdateDownLoadDirPath = _UpdateDownLoadDirPath.Replace(@"\\", @"\");
                _UpdateDownLoadDirPath = _UpdateDownLoadDirPath.Replace("\"", "");
                // Only OnlyExeUpdate needs the application directory, because that path copies
                // files into it and restarts the exe from it. Other update types do not assign
                // _AppDirPath here.
                if (_objSftVersionUpdateParam.UpdateType == (int)EnumUpdateType.OnlyExeUpdate)
                {
                    if (arrArgs.Length >= 5)
                    {
                        _AppDirPath = arrArgs[4];
                        _AppDirPath = _AppDirPath.Replace(@"\\", @"\");
                        _AppDirPath = _AppDirPath.Replace("\"", "");
                    }
                    else
                    {
                        sMessage = "请在命令行输入应用程序的安装路径";
                        return false;
                    }
                }
                // ClientHelp.BaseUri is static, so a non-empty value changes the API base for
                // every later ClientHelp call; an empty or null value keeps the current base.
                if (!string.IsNullOrEmpty(sBaseApiURI))  ClientHelp.BaseUri = sBaseApiURI;
                #region 获取服务器Oss配置信息
                // Blocks on the asynchronous POST through .Result. The response is parsed as an
                // ApiResult, and its Data string is AES-decrypted by AESHelper and then parsed as
                // OssConfig.
                var apiResultStr = ClientHelp.TryPostAsync("api/Base/GetOssStoreConfig", "").Result;
                var apiResult = JsonHelper.ToObject<ApiResult<string>>(apiResultStr);
                _ossCfg = JsonHelper.ToObject<OssConfig>(AESHelper.Decrypt(apiResult.Data));

                // If the decrypted text does not yield a config, Init fails with its own message
                // and no OSS client is built.
                if (_ossCfg != null)
                {
                    _ossClient = new OssClient(_ossCfg.EndPortAddress, _ossCfg.AccessKeyID, _ossCfg.AccessKeyScrect);
                    if (_ossClient == null)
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
                // IsDebug is stored only when every step above succeeds, so after a failed Init
                // the logging keeps its default of true.
                this.IsDebug = IsDebug;
            }
            catch (Exception ex)
            {
                // The text includes the stack trace, so callers that display sMessage get
                // multi-line output.
                sMessage = ex.Message + ex.StackTrace;
                return false;
            }
            return true;
        }
        #region 事件
        /// <summary>
        /// Protected, so outside code can attach a handler only through
        /// RegisterMessageProccessEvents; every raise checks for null first, so running with no
        /// handler simply skips the messages.
        /// </summary>
        protected event SoftUpdateMessageProccessEventsHandler MessgeProccessEventHandlers;
        #endregion

        /// <summary>
        /// 运行程序
        /// </summary>
        /// <returns>运行结果</returns>
        public bool RunProgram()
        {
            // Restarts the application without updating it: it builds the exe path from
            // _AppDirPath and _AppName, stops any running instance and starts the exe. Results are
            // logged under AppContext.BaseDirectory\logs when IsDebug is set.
            string sDebugLogPath = AppContext.BaseDirectory;
            // Assigned inside the task and read only after Wait returns, so the success message
            // shows the full exe path that was built.
            string AppDirPath = string.Empty;
            //运行应用程序
            Task<bool> taskRunApp = Task.Run(() =>
            {
                string sMessage = string.Empty;
                if (MessgeProccessEventHandlers != null)
                {
                    // A StepItem with Step and Total of 0 marks an informational message that is
                    // not tied to a progress bar; the last argument tags the stage the message
                    // belongs to.
                    var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "重启应用程序[" + _AppName + "]...", Step = 0, Total = 0 }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.RunProgram);
                    MessgeProccessEventHandlers(m_objUserData, message);
                    
                }
                //重启应用程序
                if (_AppDirPath.LastIndexOf("\\") == (_AppDirPath.Length - 1)) AppDirPath = _AppDirPath + _AppName + ".exe";
                else AppDirPath = _AppDirPath + @"\" + _AppName + ".exe";
                // The path above gets a backslash only when _AppDirPath lacks a trailing one, so
                // C:\App\ and C:\App both give C:\App\Foo.exe for the app name Foo. An empty
                // _AppDirPath makes LastIndexOf return -1, which equals Length-1, so the path is
                // just Foo.exe.
                bool bResultRunApp = RunAppProgram(AppDirPath, _AppName, ref sMessage);
                if (!bResultRunApp)
                {
                    // The log file name is "log" plus today's date in yyyy-MM-dd form, so each day
                    // appends to its own file. A failure logs the error text and a success logs
                    // the exe path.
                    if (IsDebug) Log.WriteLog(sDebugLogPath + @"\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "RunAppProgram----" + sMessage);
                }
                else
                {
                    if (IsDebug) Log.WriteLog(sDebugLogPath + @"\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "RunAppProgram----" + AppDirPath + "成功!");
                }
                return bResultRunApp;
            });
            // Blocks the caller until the restart attempt finishes; Wait rethrows anything the
            // task threw, wrapped in an AggregateException.
            taskRunApp.Wait();
            if (taskRunApp.Result)
            {
                if (MessgeProccessEventHandlers != null)
                {
                    var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "重启应用程序[" + AppDirPath + "]成功！", Step = 0, Total = 0 }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.RunProgram);
                    MessgeProccessEventHandlers(m_objUserData, message);
                    
                }
                return true;
            }
            else return false;
        }
        /// <summary>
        /// 注册消息处理函数
        /// </summary>
        /// <param name="objHandler">消息处理函数</param>
        /// <param name="objUserData">传递的数据</param>
        public void RegisterMessageProccessEvents(SoftUpdateMessageProccessEventsHandler objHandler, object objUserData)
        {
            // Later calls are ignored entirely, including their user data, so a second handler
            // never replaces or joins the first.
            if (!m_bMsgProccessRegistor)
            {
                MessgeProccessEventHandlers += objHandler;
                m_bMsgProccessRegistor = true;
                m_objUserData = objUserData;
            }
        }
        /// <summary>
        /// 升级线程方法
        /// </summary>
        public void ThreadUpdateProc()
        {
            //延迟3秒
            Thread.Sleep(3000);
            // The parameterless void signature suits a thread start. After a 3000 ms pause it runs
            // VersionUpdate and discards both the result and the error text, so outcomes are
            // visible only through the handler and the log.
            string sMessage = string.Empty;
            VersionUpdate(ref sMessage);
        }
        /// <summary>
        /// 版本升级
        /// </summary>
        /// <param name="sMessage">返回错误信息</param>
        /// <returns></returns>
        public bool VersionUpdate(ref string sMessage)
        {
            // A null _ossCfg means Init was not called or did not get the storage settings; the
            // update then returns false before any event is raised.
            if (_ossCfg != null)
            {
                if (_ossClient == null)
                {
                    _ossClient = new OssClient(_ossCfg.EndPortAddress, _ossCfg.AccessKeyID, _ossCfg.AccessKeyScrect);
                    if (_ossClient == null)
                    {
                        sMessage = "Oss客户端初始化失败";
                        return false;
                    }
                }
            }
            else
            {
                sMessage = "无Oss存储的配置文件";
                return false;
            }
            // iTotal is the enum value of the last step for the update type, sent with the Start
            // event as the overall step count; any other UpdateType value leaves it at 0.
            int iTotal = 0;
            if (_objSftVersionUpdateParam.UpdateType == (int)EnumUpdateType.InstallSoftWareUpdate) iTotal = (int)EnumSoftUpdateStep.InstallSoftWare;
            if (_objSftVersionUpdateParam.UpdateType == (int)EnumUpdateType.OnlyExeUpdate) iTotal = (int)EnumSoftUpdateStep.RunProgram;
            if (MessgeProccessEventHandlers != null)
            {
                // The Start event goes out before any work begins, so a handler can size its
                // progress display from iTotal.
                var message = new SoftUpdateMessageProccessEvents(iTotal, (uint)EnumSoftUpdateMessageType.Start, (uint)EnumSoftUpdateStep.NULL);
                MessgeProccessEventHandlers(m_objUserData, message);
                
            }
            #region 下载升级文件
            // Each stage below runs in Task.Run and is waited on before the next starts, so stages
            // never overlap and VersionUpdate blocks its caller throughout. Each lambda keeps its
            // own sMessage, so stage error text reaches the debug log and handlers but never the
            // caller's sMessage.
            string sDebugLogPath = AppContext.BaseDirectory;
            Task<bool> taskDownLoadFiles = Task.Run(() =>
            {
                if (MessgeProccessEventHandlers != null)
                {
                    var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "开始下载升级文件...", Step = 0, Total = 0 }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.DownLoadFile);
                    MessgeProccessEventHandlers(m_objUserData, message);
                    
                }
                string sMessage = string.Empty;
                var files = _objSftVersionUpdateParam.Files;
                // files refers to the same list as the update parameters. DownloadFiles rewrites
                // each entry's FileName to its local path, and UnZipFiles later opens the archives
                // by that path.
                bool bDowRes = DownloadFiles(_UpdateDownLoadDirPath, ref files, ref sMessage);
                if (!bDowRes)
                {
                    if (IsDebug) Log.WriteLog(sDebugLogPath + @"\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "DownloadFiles----" + sMessage);
                    return bDowRes;
                }
                else _objSftVersionUpdateParam.Files = files;
                return bDowRes;
            });
            taskDownLoadFiles.Wait();
            #endregion
            // A failed download ends the update with false, and nothing is extracted, installed or
            // deleted.
            if (taskDownLoadFiles.Result)
            {
                //文件解压
                Task<bool> taskUnZipFiles = Task.Run(() =>
                {
                    if (MessgeProccessEventHandlers != null)
                    {
                        var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "解压升级文件...", Step = 0, Total = 0 }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.UnCompress);
                        MessgeProccessEventHandlers(m_objUserData, message);
                        
                    }
                    string sMessage = string.Empty;
                    // Extracts into the same directory the archives were downloaded to, opening
                    // them by the full paths that DownloadFiles stored.
                    bool bUnZipRes = UnZipFiles(_UpdateDownLoadDirPath, _objSftVersionUpdateParam.Files, ref sMessage);
                    if (!bUnZipRes)
                    {
                        if (IsDebug) Log.WriteLog(sDebugLogPath + @"\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "UnZipFiles----" + sMessage);
                    }
                    return bUnZipRes;
                });
                taskUnZipFiles.Wait();
                if (taskUnZipFiles.Result)
                {
                    #region 安装程序
                    // InstallSoftWareUpdate launches the downloaded installer named by the third
                    // argument; _Run is not consulted on this path, so the app is not restarted
                    // here.
                    if (_objSftVersionUpdateParam.UpdateType == (int)EnumUpdateType.InstallSoftWareUpdate)
                    {
                        if (MessgeProccessEventHandlers != null)
                        {
                            var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "运行安装包...", Step = 0, Total = 0 }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.InstallSoftWare);
                            MessgeProccessEventHandlers(m_objUserData, message);
                        }
                        Task<bool> taskInstallSoftWare = Task.Run(() =>
                        {
                            string sMessage = string.Empty;
                            string UptInstallFilePath = string.Empty;
                            // Same trailing-backslash rule as the app path: D:\Upd with the
                            // installer name Setup gives D:\Upd\Setup.exe.
                            if (_UpdateDownLoadDirPath.LastIndexOf("\\") == (_UpdateDownLoadDirPath.Length - 1)) UptInstallFilePath = _UpdateDownLoadDirPath + _InstallName + ".exe";
                            else UptInstallFilePath = _UpdateDownLoadDirPath + @"\" + _InstallName + ".exe";
                            bool bInstallsft = InstallSoftWare(UptInstallFilePath, _InstallName, _AppDirPath, ref sMessage);
                            if (!bInstallsft)
                            {
                                if (IsDebug) Log.WriteLog(sDebugLogPath + @"\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "InstallSoftWare----" + sMessage);
                            }
                            return bInstallsft;
                        });
                        taskInstallSoftWare.Wait();

                        // Only a failure to start the installer ends the run with false; a success
                        // falls through to deleting the update files.
                        if (taskInstallSoftWare.Result)
                        {
                            if (MessgeProccessEventHandlers != null)
                            {
                                var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "应用程序[" + _AppName + "]版本[" + _objSftVersionUpdateParam.Version + "]已经安装成功！", Step = 0, Total = 0 }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.InstallSoftWare);
                                MessgeProccessEventHandlers(m_objUserData, message);
                                
                            }
                        }
                        else return false;
                    }
                    #endregion
                    else if (_objSftVersionUpdateParam.UpdateType == (int)EnumUpdateType.OnlyExeUpdate)
                    {
                        #region 变更文件目录
                        // OnlyExeUpdate copies the download directory, which now holds the
                        // extracted files, into the application directory given as the fifth
                        // argument.
                        Task<bool> taskUpdateFiles = Task.Run(() =>
                        {
                            if (MessgeProccessEventHandlers != null)
                            {
                                var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "更新应用程序...", Step = 0, Total = 0 }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.UpdateApp);
                                MessgeProccessEventHandlers(m_objUserData, message);
                            }
                            string sMessage = string.Empty;
                            bool bUpdFiles = UpdateFiles(_UpdateDownLoadDirPath, _AppDirPath, ref sMessage);
                            if (!bUpdFiles)
                            {
                                if (IsDebug) Log.WriteLog(sDebugLogPath + @"\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "UpdateFiles----" + sMessage);
                            }
                            else
                            {
                                if (IsDebug) Log.WriteLog(sDebugLogPath + @"\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "UpdateFiles----" + _UpdateDownLoadDirPath + " " + _AppDirPath + "成功!");
                            }
                            return bUpdFiles;
                        });
                        taskUpdateFiles.Wait();

                        // A failed copy returns false at once, so the downloaded and extracted
                        // files stay in place for inspection or a retry.
                        if (taskUpdateFiles.Result)
                        {
                            if (MessgeProccessEventHandlers != null)
                            {
                                var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "应用程序[" + _AppName + "]版本[" + _objSftVersionUpdateParam.Version + "]已经更新成功！", Step = 0, Total = 0 }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.UpdateApp);
                                MessgeProccessEventHandlers(m_objUserData, message);
                            }
                            // The restart happens only when Init was called with bRun true, and
                            // only after the copy has succeeded.
                            if (_Run)
                            {
                                //运行应用程序
                                string AppDirPath = string.Empty;
                                // Same restart logic as RunProgram, repeated inline. A failed
                                // restart is logged but does not make VersionUpdate return false;
                                // the run still goes on to cleanup.
                                Task<bool> taskRunApp = Task.Run(() =>
                                {
                                    string sMessage = string.Empty;
                                    if (MessgeProccessEventHandlers != null)
                                    {
                                        var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "重启应用程序[" + _AppName + "]...", Step = 0, Total = 0 }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.RunProgram);
                                        MessgeProccessEventHandlers(m_objUserData, message);
                                        
                                    }
                                    //重启应用程序
                                    if (_AppDirPath.LastIndexOf("\\") == (_AppDirPath.Length - 1)) AppDirPath = _AppDirPath + _AppName + ".exe";
                                    else AppDirPath = _AppDirPath + @"\" + _AppName + ".exe";
                                    bool bResultRunApp = RunAppProgram(AppDirPath, _AppName, ref sMessage);
                                    if (!bResultRunApp)
                                    {
                                        if (IsDebug) Log.WriteLog(sDebugLogPath + @"\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "RunAppProgram----" + sMessage);
                                        return bResultRunApp;
                                    }
                                    else
                                    {
                                        if (IsDebug) Log.WriteLog(sDebugLogPath + @"\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "RunAppProgram----" + AppDirPath + "成功!");
                                    }
                                    return bResultRunApp;
                                });
                                taskRunApp.Wait();
                                if (taskRunApp.Result)
                                {
                                    if (MessgeProccessEventHandlers != null)
                                    {
                                        var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "重启应用程序[" + AppDirPath + "]成功！", Step = 0, Total = 0 }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.RunProgram);
                                        MessgeProccessEventHandlers(m_objUserData, message);
                                        
                                    }
                                }
                            }
                        }
                        else return false;
                    }
                    #endregion
                    #region 删除升级文件
                    // Reached after a successful install or copy, and also for UpdateType values
                    // that match neither branch, which skip straight from extraction to cleanup.
                    Task<bool> taskDeleteUpGradeFiles = Task.Run(() =>
                    {
                        if (MessgeProccessEventHandlers != null)
                        {
                            var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "删除升级文件...", Step = 0, Total = 0 }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.DeleteUpdateFile);
                            MessgeProccessEventHandlers(m_objUserData, message);
                        }
                        string sMessage = string.Empty;
                        bool bDeleteRes = DeleteUpGradeFiles(_UpdateDownLoadDirPath, ref sMessage);
                        if (!bDeleteRes)
                        {
                            if (IsDebug) Log.WriteLog(sDebugLogPath + @"\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "DeleteUpGradeFiles----" + sMessage);
                            return bDeleteRes;
                        }
                        else
                        {
                            if (IsDebug) Log.WriteLog(sDebugLogPath + @"\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "DeleteUpGradeFiles----" + _UpdateDownLoadDirPath + "成功!");
                        }
                        return bDeleteRes;
                    });
                    taskDeleteUpGradeFiles.Wait();
                    // A failed deletion is only logged and reported through the handler; the
                    // Complete event still follows and the method returns true.
                    if (taskDeleteUpGradeFiles.Result)
                    {
                        if (MessgeProccessEventHandlers != null)
                        {
                            var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "删除升级文件成功！", Step = 0, Total = 0 }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.DeleteUpdateFile);
                            MessgeProccessEventHandlers(m_objUserData, message);
                        }
                    }
                    #endregion
                    // The Complete event is raised for every run that got past extraction and did
                    // not fail the install or copy, regardless of the restart and cleanup results.
                    if (MessgeProccessEventHandlers != null)
                    {
                        var message = new SoftUpdateMessageProccessEvents(@"程序自动更新完成！", (uint)EnumSoftUpdateMessageType.Complete, (uint)EnumSoftUpdateStep.NULL);
                        MessgeProccessEventHandlers(m_objUserData, message);
                    }
                }
                else return false;
            }
            else return false;
            return true;

        }
        /// <summary>
        /// 下载更新文件
        /// </summary>
        /// <param name="sDownLoadPath">下载文件目录</param>
        /// <param name="sMessage">返回错误信息</param>
        /// <returns>返回处理信息</returns>
        private bool DownloadFiles(string sDownLoadPath, ref List<UpdateFiles> Files, ref string sMessage)
        {
            // Any exception, such as a null Files list, an OSS error or a file write failure, is
            // reported as an Exception event and returns false with its message.
            try
            {
                // The download directory must already exist; it is not created here.
                if (Directory.Exists(sDownLoadPath))
                {
                    foreach (UpdateFiles file in Files)
                    {
                        // A successful download stores the full local path in FileName, so entries
                        // that already contain the download path are skipped and a repeated call
                        // downloads only the remaining files.
                        if (file.FileName.IndexOf(sDownLoadPath) == -1)
                        {
                            // FileMode.Create below overwrites any existing file of this name.
                            string FileName = sDownLoadPath + @"\" + file.FileName;
                            //Oss处理标准
                            if (_ossClient.DoesObjectExist(_ossCfg.OssFileBucketName, file.OssKeyName))
                            {
                                using (Stream reader = _ossClient.GetObject(_ossCfg.OssFileBucketName, file.OssKeyName).Content)
                                {
                                    // SplitCount is FileSize divided by 64 KiB and rounded up: a
                                    // FileSize of 150000 gives 2 full chunks plus 18928 bytes, so
                                    // 3. It only sets Total for progress; the copy itself runs
                                    // until the stream ends.
                                    long SplitSize = 1024 * 64;
                                    long SplitCount = file.FileSize / SplitSize;
                                    if (file.FileSize % SplitSize > 0)
                                    {
                                        SplitCount = SplitCount + 1;
                                    }
                                    if (MessgeProccessEventHandlers != null)
                                    {
                                        var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "下载文件[" + file.FileName + "]中...", Step = 0, Total = Convert.ToInt32(SplitCount) }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.DownLoadFile);
                                        MessgeProccessEventHandlers(m_objUserData, message);
                                    }
                                    byte[] data = new byte[SplitSize];
                                    using (FileStream writer = File.Open(FileName, FileMode.Create))
                                    {
                                        int count = 0;
                                        var iStep = 1;
                                        // Read may return fewer than 65536 bytes, so Step counts
                                        // reads rather than chunks and matches Total only when
                                        // every read fills the buffer. A return of 0 marks the end
                                        // of the stream.
                                        while ((count = reader.Read(data, 0, Convert.ToInt32(SplitSize))) != 0)
                                        {
                                            writer.Write(data, 0, count);
                                            if (MessgeProccessEventHandlers != null)
                                            {
                                                var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "下载文件" + file.FileName + "中...", Step = iStep++, Total = Convert.ToInt32(SplitCount) }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.DownLoadFile);
                                                MessgeProccessEventHandlers(m_objUserData, message);
                                            }
                                            
                                        }
                                    }
                                }
                                // Set only after both streams are closed, so an entry whose
                                // download threw still holds its original name.
                                file.FileName = FileName;
                            }
                            else
                            {
                                // A missing object stops the whole download at this entry and
                                // leaves earlier files on disk; sMessage is not set on this path,
                                // and Step uses the class field iStep.
                                if (MessgeProccessEventHandlers != null)
                                {
                                    var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "下载文件[" + file.FileName + "]失败，文件不存在或者已被删除", Step = iStep++ }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.NULL);
                                    MessgeProccessEventHandlers(m_objUserData, message);
                                    
                                }
                                return false;
                            }

                        }
                    }
                }
                else
                {
                    // Unlike the missing-object case, this failure sets sMessage and is raised as
                    // an Exception event rather than an Info event.
                    sMessage = "应用程序更新文件下载文件目录不存在";
                    if (MessgeProccessEventHandlers != null)
                    {
                        var message = new SoftUpdateMessageProccessEvents(sMessage, (uint)EnumSoftUpdateMessageType.Exception, (uint)EnumSoftUpdateStep.NULL);
                        MessgeProccessEventHandlers(m_objUserData, message);
                        
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                if (MessgeProccessEventHandlers != null)
                {
                    var message = new SoftUpdateMessageProccessEvents(ex.Message + ex.StackTrace, (uint)EnumSoftUpdateMessageType.Exception, (uint)EnumSoftUpdateStep.NULL);
                    MessgeProccessEventHandlers(m_objUserData, message);
                    
                }
                sMessage = ex.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// 更新文件解压
        /// </summary>
        /// <param name="sMessage">返回错误信息</param>
        /// <returns>返回处理结果</returns>
        private bool UnZipFiles(string sDestDirPath, List<UpdateFiles> Files, ref string sMessage)
        {
            try
            {
                // iStep counts two progress steps per archive (extract, then delete) and one
                // silent step per other file, against a Total of Files.Count * 2. With one .zip
                // and one .exe, steps 1 and 2 go to the zip and the exe is counted without a
                // message.
                int iStep = 1;
                if (Directory.Exists(sDestDirPath))
                {
                    foreach (UpdateFiles file in Files)
                    {
                        // The lower-cased extension picks the extractor, so .ZIP and .zip are
                        // treated alike; files with any other extension are left in place
                        // untouched.
                        FileInfo fi = new FileInfo(file.FileName);
                        string ExtName = fi.Extension.ToLower();
                        //解压缩文件
                        if (ExtName == ".zip")
                        {
                            //解压缩.zip 压缩包文件
                            using (IArchive tempArchive = ArchiveFactory.Open(file.FileName))
                            {
                                // Directory entries are skipped. ExtractFullPath recreates each
                                // entry's folders under sDestDirPath, and Overwrite replaces files
                                // that already exist there.
                                foreach (var entry in tempArchive.Entries)
                                {
                                    if (!entry.IsDirectory)
                                    {
                                        entry.WriteToDirectory(sDestDirPath, new ExtractionOptions()
                                        {
                                            ExtractFullPath = true,
                                            Overwrite = true
                                        });
                                    }
                                }
                            }
                            if (MessgeProccessEventHandlers != null)
                            {
                                var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "解压文件[" + file.FileName + "]成功！", Step = iStep++, Total = Files.Count * 2 }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.NULL);
                                MessgeProccessEventHandlers(m_objUserData, message);
                            }
                            // The archive is deleted once it has been extracted, so the archive
                            // file itself no longer sits in the directory that the copy step
                            // reads.
                            fi.Delete();
                            if (MessgeProccessEventHandlers != null)
                            {
                                var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "删除文件[" + file.FileName + "]成功！", Step = iStep++, Total = Files.Count * 2 }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.NULL);
                                MessgeProccessEventHandlers(m_objUserData, message);
                            }
                        }
                        else if (ExtName == ".rar")
                        {
                            //解压缩.rar压缩包文件
                            using (Stream stream = File.OpenRead(file.FileName))
                            {
                                // The rar branch reads forward-only through ReaderFactory, which
                                // detects the format from the stream, while .zip and .7z are
                                // opened as whole archives through ArchiveFactory.
                                var reader = SharpCompress.Readers.ReaderFactory.Open(stream);
                                while (reader.MoveToNextEntry())
                                {
                                    if (!reader.Entry.IsDirectory)
                                    {
                                        reader.WriteEntryToDirectory(sDestDirPath, new ExtractionOptions()
                                        {
                                            ExtractFullPath = true,
                                            Overwrite = true
                                        });
                                    }
                                }
                            }
                            if (MessgeProccessEventHandlers != null)
                            {
                                var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "解压文件[" + file.FileName + "]成功！", Step = iStep++, Total = Files.Count * 2 }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.NULL);
                                MessgeProccessEventHandlers(m_objUserData, message);
                            }
                            fi.Delete();
                            if (MessgeProccessEventHandlers != null)
                            {
                                var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "删除文件[" + file.FileName + "]成功！", Step = iStep++, Total = Files.Count * 2 }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.NULL);
                                MessgeProccessEventHandlers(m_objUserData, message);
                            }
                        }
                        else if (ExtName == ".7z")
                        {
                            //解压缩.7z压缩包文件
                            IArchive tempArchive = ArchiveFactory.Open(file.FileName);
                            // Same extraction rules as .zip; the archive is disposed explicitly
                            // before its file is deleted, because a file that is still open could
                            // not be removed.
                            foreach (var entry in tempArchive.Entries)
                            {
                                if (!entry.IsDirectory)
                                {
                                    entry.WriteToDirectory(sDestDirPath, new ExtractionOptions()
                                    {
                                        ExtractFullPath = true,
                                        Overwrite = true
                                    });
                                }
                            }
                            tempArchive.Dispose();
                            if (MessgeProccessEventHandlers != null)
                            {
                                var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "解压文件[" + file.FileName + "]成功！", Step = iStep++, Total = Files.Count * 2 }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.NULL);
                                MessgeProccessEventHandlers(m_objUserData, message);
                                
                            }
                            fi.Delete();
                            if (MessgeProccessEventHandlers != null)
                            {
                                var message = new SoftUpdateMessageProccessEvents(new SoftUpdateMessageProccessEvents.StepItem() { Message = "删除文件[" + file.FileName + "]成功！", Step = iStep++, Total = Files.Count * 2 }, (uint)EnumSoftUpdateMessageType.Info, (uint)EnumSoftUpdateStep.NULL);
                                MessgeProccessEventHandlers(m_objUserData, message);
                            }
                        }
                        else { iStep++; }
                    }
                }
                else
                {
                    // The destination directory is checked once, before any archive is touched, so
                    // nothing is extracted when it is missing.
                    sMessage = "应用程序更新文件下载文件目录不存在";
                    if (MessgeProccessEventHandlers != null)
                    {
                        var message = new SoftUpdateMessageProccessEvents(sMessage, (uint)EnumSoftUpdateMessageType.Exception, (uint)EnumSoftUpdateStep.NULL);
                        MessgeProccessEventHandlers(m_objUserData, message);
                        
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                // An exception in one archive stops the loop, so later archives are not extracted
                // and earlier ones are already extracted and deleted.
                sMessage = ex.Message + ex.StackTrace;
                if (MessgeProccessEventHandlers != null)
                {
                    var message = new SoftUpdateMessageProccessEvents(sMessage, (uint)EnumSoftUpdateMessageType.Exception, (uint)EnumSoftUpdateStep.NULL);
                    MessgeProccessEventHandlers(m_objUserData, message);
                    
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// 更新文件
        /// </summary>
        /// <param name="sMessage">返回错误信息</param>
        /// <returns>返回处理结果</returns>
        private bool UpdateFiles(string sUpdFilesDir, string sAppDir, ref string sMessage)
        {
            try
            {
                // Both directories must exist. The copy itself is done by
                // FileOptHelper.CopyDirectory, from the download directory into the application
                // directory.
                if (Directory.Exists(sUpdFilesDir) && Directory.Exists(sAppDir))
                {
                    FileOptHelper.CopyDirectory(sUpdFilesDir, sAppDir);
                }
                else
                {
                    sMessage = sUpdFilesDir + "或" + sAppDir + "不存在";
                    if (MessgeProccessEventHandlers != null)
                    {
                        var message = new SoftUpdateMessageProccessEvents(sMessage, (uint)EnumSoftUpdateMessageType.Exception, (uint)EnumSoftUpdateStep.NULL);
                        MessgeProccessEventHandlers(m_objUserData, message);
                    }
                    return false;
                }
            }

            catch (Exception ex)
            {
                // Any exception from the copy is reported the same way as a missing directory: as
                // an Exception event, with sMessage holding the text and stack trace.
                sMessage = ex.Message + ex.StackTrace;
                if (MessgeProccessEventHandlers != null)
                {
                    var message = new SoftUpdateMessageProccessEvents(sMessage, (uint)EnumSoftUpdateMessageType.Exception, (uint)EnumSoftUpdateStep.NULL);
                    MessgeProccessEventHandlers(m_objUserData, message);
                    
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// 安装应用程序
        /// </summary>
        /// <param name="sUptInstallFilePath">服务器下载安装文件存放目录</param>
        /// <param name="sInstallFileName">安装文件名</param>
        /// <param name="sAppDir">安装目录</param>
        /// <param name="sMessage">返回错误信息</param>
        /// <returns>返回运行结果</returns>
        private bool InstallSoftWare(string sUptInstallFilePath, string sInstallFileName, string sAppDir, ref string sMessage)
        {
            try
            {
                // If a process named after the installer is already running, KillProcess is
                // retried every 100 ms with no limit until it reports success. The installer is
                // then started with the application directory as the second argument to
                // ProcessHelper.StartProcess.
                if (ProcessHelper.FindProcess(sInstallFileName))
                {
                    while (true)
                    {
                        if (ProcessHelper.KillProcess(sInstallFileName, false))
                        {
                            break;
                        }
                        Thread.Sleep(100);
                    }
                }
                ProcessHelper.StartProcess(sUptInstallFilePath, sAppDir);
            }
            catch (Exception ex)
            {
                sMessage = ex.Message + ex.StackTrace;
                if (MessgeProccessEventHandlers != null)
                {
                    var message = new SoftUpdateMessageProccessEvents(sMessage, (uint)EnumSoftUpdateMessageType.Exception, (uint)EnumSoftUpdateStep.NULL);
                    MessgeProccessEventHandlers(m_objUserData, message);
                    
                }
                return false;
            }
            return true;

        }
        /// <summary>
        /// 运行应用程序
        /// </summary>
        /// <param name="sAppPath">应用程序路径</param>
        /// <param name="sAppName">应用程序名</param>
        /// <param name="sMessage">返回错误信息</param>
        /// <returns>返回处理结果</returns>
        private bool RunAppProgram(string sAppPath, string sAppName, ref string sMessage)
        {
            try
            {
                // Any running process with the app's name is stopped first, retrying every 100 ms
                // until KillProcess returns true, so the new start does not run next to an old
                // instance. The exe is then started with an empty second argument.
                if (ProcessHelper.FindProcess(sAppName))
                {
                    while (true)
                    {
                        if (ProcessHelper.KillProcess(sAppName, false))
                        {
                            break;
                        }
                        Thread.Sleep(100);
                    }
                }
                ProcessHelper.StartProcess(sAppPath, "");
            }
            catch (Exception ex)
            {
                sMessage = ex.Message + ex.StackTrace;
                if (MessgeProccessEventHandlers != null)
                {
                    var message = new SoftUpdateMessageProccessEvents(sMessage, (uint)EnumSoftUpdateMessageType.Exception, (uint)EnumSoftUpdateStep.NULL);
                    MessgeProccessEventHandlers(m_objUserData, message);
                    
                }
                return false;
            }
            return true;
        }
        //删除升级文件
        /// <summary>
        /// 删除更新文件
        /// </summary>
        /// <param name="sMessage">返回错误信息</param>
        /// <returns></returns>
        private bool DeleteUpGradeFiles(string sUPGradeFilePath, ref string sMessage)
        {
            try
            {
                // Directory.GetFiles lists only files directly in the directory, so subdirectories
                // created by extraction stay with their contents. The first deletion that throws
                // stops the loop and returns false.
                string[] files = Directory.GetFiles(sUPGradeFilePath);
                foreach (string file in files)
                {
                    FileInfo fi = new FileInfo(file);
                    fi.Delete();
                }
            }
            catch (Exception ex)
            {
                sMessage = ex.Message + ex.StackTrace;
                if (MessgeProccessEventHandlers != null)
                {
                    var message = new SoftUpdateMessageProccessEvents(sMessage, (uint)EnumSoftUpdateMessageType.Exception, (uint)EnumSoftUpdateStep.NULL);
                    MessgeProccessEventHandlers(m_objUserData, message);
                    
                }
                return false;
            }
            return true;
        }
    }
}
