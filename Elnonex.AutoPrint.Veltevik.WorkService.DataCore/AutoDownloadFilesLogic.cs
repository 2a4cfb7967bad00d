/*
 * Polls a server API for one organization's files that have not yet been downloaded, copies each
 * from an Aliyun OSS bucket into a local root folder, and then reports each copy back to the
 * server. Init must succeed first: it fetches the encrypted OSS settings, builds the OSS client,
 * and stores the encrypted organization ID, the save root and the debug flag that the worker loop
 * reads. StartAutoDownloadThread runs AutoDownLoadProc on its own thread, and
 * EndAutoDownloadThread sets the exit flag and waits for that thread to stop. GetSaveFilePath
 * keeps every target path inside the save root.
 */
using Aliyun.OSS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Elnonex.AutoPrint.Veltevik.Core.Entitys;
using Elnonex.AutoPrint.Veltevik.Core.VO;
using Elnonex.AutoPrint.Veltevik.WorkService.DataCore.Helper;

namespace Elnonex.AutoPrint.Veltevik.WorkService.DataCore
{
    public class AutoDownloadFilesLogic
    {
        /// <summary>
        /// The single instance is created when the class loads; the constructor is private, so
        /// callers reach it only through GetInstance.
        /// </summary>
        private static AutoDownloadFilesLogic m_obj = new AutoDownloadFilesLogic();

        private string BaseApiURI = String.Empty;
        private System.Threading.Thread m_AutoDownloadThread;
        private bool _IsDebug;
        /// <summary>
        /// Sent as the FindModel Id when asking for pending files; the worker loop makes no
        /// requests while this is empty.
        /// </summary>
        private string OrgIDAES = String.Empty;
        private string SaveFileRootPath = String.Empty;
        private OssConfig _ossCfg;
        private OssClient _ossClient;

        private AutoDownloadFilesLogic()
        { }

        ~AutoDownloadFilesLogic()
        { }

        /// <summary>
        /// Read by the worker loop before each round and set by EndAutoDownloadThread.
        /// </summary>
        private bool m_bExit;

        public static AutoDownloadFilesLogic GetInstance()
        {
            return m_obj;
        }

        /// <summary>
        /// Returns false and puts the reason in sMessage on failure; any exception is caught and
        /// its message plus stack trace are returned there. ClientHelp.BaseUri is only replaced
        /// when sBaseApiURI is non-empty, otherwise its earlier value is used.
        /// </summary>
        public bool Init(string sOrgIDBase64, string sSaveFileRootPath, string sBaseApiURI, bool bDebug, ref string sMessage)
        {
            try
            {
                //初始化客户端
                if (!string.IsNullOrEmpty(sBaseApiURI))
                {
                    ClientHelp.BaseUri = sBaseApiURI;
                }

                //从服务器获取配置
                var jr = ClientHelp.TryPostAsync("api/Base/GetOssStoreConfig", "");
                // Reading Result blocks until the post completes; the reply's Data is
                // AES-encrypted JSON that is decrypted into OssConfig on the next line.
                var ar = JsonHelper.ToObject<ApiResult<string>>(jr.Result);
                _ossCfg = JsonHelper.ToObject<OssConfig>(AESHelper.Decrypt(ar.Data));

                //初始化Oss客户端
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

                //初始化企业机构编号
                OrgIDAES = AESHelper.Encrypt(Encoding.UTF8.GetString(Convert.FromBase64String(sOrgIDBase64)));

                //初始化本地文件保存路径
                SaveFileRootPath = sSaveFileRootPath;

                //初始化服务端API地址
                BaseApiURI = sBaseApiURI;

                //调试标志
                _IsDebug = bDebug;
            }
            catch (Exception ex)
            {
                sMessage = ex.Message + ex.StackTrace;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 开始自动下载线程
        /// </summary>
        public void StartAutoDownloadThread()
        {
            // A second call is ignored while a thread reference is held.
            if (m_AutoDownloadThread != null)
            {
                return;
            }

            m_AutoDownloadThread = new Thread(AutoDownLoadProc);
            if (m_AutoDownloadThread == null)
            {
                return;
            }

            m_AutoDownloadThread.Priority = ThreadPriority.Highest;
            m_AutoDownloadThread.Start();
        }

        /// <summary>
        /// 结束自动下载线程
        /// </summary>
        public void EndAutoDownloadThread()
        {
            // Spins in 10 ms steps until the worker reaches Stopped or Aborted. The worker sleeps
            // 10 seconds between rounds, so this can block for that long plus the time of one
            // round.
            lock (this)
            {
                m_bExit = true;
                while (m_AutoDownloadThread != null &&
                        (m_AutoDownloadThread.ThreadState != ThreadState.Stopped &&
                        m_AutoDownloadThread.ThreadState != ThreadState.Aborted))
                {
                    Thread.Sleep(10);
                }
                m_AutoDownloadThread = null;
            }
        }

        /// <summary>
        /// 获取本地保存路径，路径必须位于保存根目录内
        /// </summary>
        private string GetSaveFilePath(string sFileName)
        {
            if (string.IsNullOrEmpty(sFileName))
            {
                return null;
            }

            // The trailing separator stops a sibling folder from matching the prefix. With root
            // C:\Save, "a.pdf" gives C:\Save\a.pdf and is accepted, "..\a.pdf" resolves to
            // C:\a.pdf and fails the prefix test, and "." resolves to the root itself and fails
            // the length test.
            var sRootPath = Path.GetFullPath(SaveFileRootPath + "\\");
            var sFilePath = Path.GetFullPath(SaveFileRootPath + "\\" + sFileName);
            if (!sFilePath.StartsWith(sRootPath, StringComparison.OrdinalIgnoreCase) || sFilePath.Length <= sRootPath.Length)
            {
                return null;
            }

            return sFilePath;
        }

        /// <summary>
        /// 自动下载进程
        /// </summary>
        private void AutoDownLoadProc()
        {
            // Debug logs go to a logs folder under the application's base directory, one file per
            // day.
            var sCurrentDir = System.AppContext.BaseDirectory;

            while (!m_bExit)
            {
                try
                {
                    if (!string.IsNullOrEmpty(OrgIDAES))
                    {
                        string RequestURI = "api/T_OssStoreFilesObject/GetNotDownOssStoreFilesObjectsByEncrypt";
                        FindModel findVo = new FindModel() { Id = OrgIDAES };
                        ApiResult<List<T_OssStoreFilesObject>> resultVo =
                            JsonHelper.ToObject<ApiResult<List<T_OssStoreFilesObject>>>(ClientHelp.TryPostAsync(RequestURI, findVo).Result);

                        // Code 0 means the server call succeeded; any other code is only logged,
                        // and only in debug mode.
                        if (resultVo.Code == 0)
                        {
                            var entitys = resultVo.Data;
                            if (entitys != null && entitys.Count > 0)
                            {
                                foreach (T_OssStoreFilesObject val in entitys)
                                {
                                    // A rejected name is skipped without calling the update API
                                    // for that record.
                                    var sSaveFilePath = GetSaveFilePath(val.FileName);
                                    if (sSaveFilePath == null)
                                    {
                                        if (_IsDebug)
                                        {
                                            Log.WriteLog(sCurrentDir + "\\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "AutoDownLoadProc::InvalidFileName----" + val.FileName);
                                        }
                                        continue;
                                    }

                                    //下载文件
                                    using (var ossObject = _ossClient.GetObject(_ossCfg.OssFileBucketName, val.OssFileObjectKey).Content)
                                    {
                                        // The object stream is copied to disk in chunks of up to
                                        // 1024 bytes.
                                        byte[] data = new byte[1024];
                                        //保存文件
                                        if (!Directory.Exists(SaveFileRootPath))
                                        {
                                            Directory.CreateDirectory(SaveFileRootPath);
                                        }
                                        // FileMode.Create overwrites an existing file with the
                                        // same name.
                                        using var fileStream = File.Open(sSaveFilePath, System.IO.FileMode.Create);
                                        //每次下载1k
                                        int i = 0;
                                        // Read returns 0 only at end of stream, which ends the
                                        // copy.
                                        while ((i = ossObject.Read(data, 0, 1024)) != 0)
                                        {
                                            fileStream.Write(data, 0, i);
                                        }
                                        fileStream.Close();
                                    }

                                    Thread.Sleep(10);
                                    //记录读取次数 并且 判断文件是否下载完成  已下载该文件则不再下载
                                    RequestURI = "api/T_OssStoreFilesObject/UpdateOssStoreFilesObjectReadTimes";
                                    // The same FindModel is reused, now carrying the record's Id
                                    // instead of the organization ID, to report that this file was
                                    // read.
                                    findVo.Id = val.Id;
                                    var updateResultVo = JsonHelper.ToObject<ApiResult<bool>>(ClientHelp.TryPostAsync(RequestURI, findVo).Result);
                                    // A failed report is logged only in debug mode, and the loop
                                    // moves on to the next file.
                                    if (updateResultVo.Code != 0 && _IsDebug)
                                    {
                                        Log.WriteLog(sCurrentDir + "\\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "UpdateOssStoreFilesObjectReadTimes::Exception----" + updateResultVo.Message);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (_IsDebug)
                            {
                                Log.WriteLog(sCurrentDir + "\\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "GetNotDownOssStoreFilesObjectsByEncrypt::Exception----" + resultVo.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any network, OSS or file error ends the rest of this round's list; the next
                    // round starts after the sleep below.
                    if (_IsDebug)
                    {
                        Log.WriteLog(sCurrentDir + "\\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "AutoDownLoadProc::Exception----" + ex.Message + ex.StackTrace);
                    }
                }

                // Ten-second poll interval. It also sets how long EndAutoDownloadThread may have
                // to wait.
                Thread.Sleep(10000);
            }
        }
    }
}
