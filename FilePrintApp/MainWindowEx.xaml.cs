/*
 * Shows an organisation's files in two grids: dgTP lists the file records returned by the server,
 * and dgDo lists the files already saved in the local download folder, each filtered by the text
 * in SeachValue. The user constructor fills both grids, loads the OSS parameters and subscribes to
 * SoftUpdate.SMSCHandler, whose messages carry one JSON file record that is appended to infoList
 * and to the static resource list; OnClosed removes that subscription. Clicking a server row's
 * link looks the record up in resource by Id, downloads it through OssHelp and opens it with the
 * shell, while local links open straight away. Deleting works per row or on the checked rows of
 * the selected tab, and reloads that grid afterwards.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elnonex.AutoPrint.Veltevik.Core.Entitys;
using Elnonex.AutoPrint.Veltevik.Core.VO;
using Elnonex.AutoPrint.Veltevik.Core;
using System.Windows.Controls.Primitives;
using System.IO;
using System.Diagnostics;
using FilePrintApp.Aop;
using System.Net.Http;
using System.Windows.Threading;

namespace FilePrintApp
{
    /// <summary>
    /// MainWindowEx.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindowEx : Window
    {
        #region 静态字段
        /// <summary>
        /// 登录令牌
        /// </summary>
        public static string Token { get; set; }
        #endregion
        #region 私有字段
        /// <summary>
        /// 当前登录用户
        /// </summary>
        private CurrentUser user = null;
        /// <summary>
        /// The folder that OssHelp.OssDownFile saves into, so a downloaded file is listed and opened
        /// from where it is.
        /// </summary>
        private string filePath = ConfigHelper.DownloadPath;
        /// <summary>
        /// The rows of dgTP. LoadFileMethod clears and refills this same list object and the
        /// message handler appends to it, so each change is followed by Items.Refresh, because a
        /// List raises no change notifications for the grid.
        /// </summary>
        private List<FileInfos> infoList = new List<FileInfos>();
        /// <summary>
        /// Full server records from the last successful load, shared by every instance of the
        /// window. It stays null until a load succeeds, and while it is null the message handler
        /// drops incoming records.
        /// </summary>
        private static List<T_OssStoreFilesObject> resource;
        #endregion
        /// <summary>
        /// 界面初始化
        /// </summary>
        public MainWindowEx()
        {
            InitializeComponent();
            // Bound once here; later code changes the list's contents and never replaces the list
            // object.
            this.dgTP.ItemsSource = infoList;
        }
        /// <summary>
        /// 窗体初始化重载
        /// </summary>
        /// <param name="_user"></param>
        public MainWindowEx(CurrentUser _user) : this()
        {
            // The rest of this constructor reads the user's fields, so _user is expected to be
            // non-null.
            user = _user;
            if (!string.IsNullOrEmpty(user.OrgInfoName))
            {
                this.Title = "光速传文";
                lblHead.Content = string.Format("{0}·光速传文", user.OrgInfoName);
                miHead.Header = string.Format("欢迎您:{0}", user.OrgInfoName.Trim());
            }
            else
            {
                this.Title = "光速传文";
            }
            // The grids are filled before the subscription below, so the resource list already
            // holds the first server response when pushed records start arriving.
            PageLoad();
            OssHelp.LoadOssParm();
            SoftUpdate.OnWJSCMessageProccess(user.OrgInfoId);
            SoftUpdate.SMSCHandler += SoftUpdate_SMSCHandler;
        }

        /// <summary>
        /// The sender carries the record as a JSON string, not as an object. The record is added to
        /// the lists on the raising thread, and only the grid refresh goes through the Dispatcher.
        /// A pushed row is added even when it does not match the current search text.
        /// </summary>
        private void SoftUpdate_SMSCHandler(object sender, EventArgs e)
        {
            var data = JsonHelper.ToObject<T_OssStoreFilesObject>((string)sender);
            if (data != null && resource != null)
            {
                // FilePath holds the server Id, not a disk path. The row's link compares that
                // value with the Ids in resource.
                var info = new FileInfos
                {
                    FileName = data.FileName,
                    FilePath = data.Id,
                    FileSize = FileHelp.GetFileSize(data.FileSize),
                    FileExt = FileHelp.GetFileExt(data.FileName),
                    LastTime = data.UploadTime
                };
                infoList.Add(info);
                // The row's link looks the file up by Id in resource.
                resource.Add(data);
                this.dgTP.Dispatcher.Invoke(() =>
                {
                    this.dgTP.Items.Refresh();
                });
            }
        }
        protected override void OnClosed(EventArgs e)
        {
            // SMSCHandler is reached through the class, so it outlives this window. Without this
            // line a closed window would stay referenced and keep receiving records.
            SoftUpdate.SMSCHandler -= SoftUpdate_SMSCHandler;
            base.OnClosed(e);
        }
        /// <summary>
        /// 页面加载
        /// </summary>
        public void PageLoad()
        {
            // Creates the folder so that listing it and saving downloads into it have a target.
            if (!Directory.Exists(filePath))
            {
                System.IO.Directory.CreateDirectory(filePath);
            }
            // Passing an empty string lists everything: Contains("") is true for every name, and
            // FileDownLoad skips filtering when the string is empty.
            LoadFileMethod("");
            FileDownLoad("");
        }
        /// <summary>
        /// 加载数据源
        /// </summary>
        private void LoadFileMethod(string seach)
        {
            if (user == null)
            {
                MessageBox.Show("用户信息失效请重新登录！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var model = new FindModel
            {
                Id = user.OrgInfoId
            };
            // .Result blocks the UI thread until the post completes. Code 0 means success. Any
            // other code leaves resource and the grid as they were.
            var backData = JsonHelper.ToObject<ApiResult<List<T_OssStoreFilesObject>>>(ClientHelp.TryPostAsync("api/T_OssStoreFilesObject/GetOssStoreFilesObjects", model, "").Result);
            if (backData.Code == 0)
            {
                // resource keeps the whole unfiltered list, and only infoList is filtered. For
                // example, with records "a.pdf" and "b.doc" and search "a", the grid shows only
                // a.pdf, but both records can still be found by Id.
                resource = backData.Data;
                infoList.Clear();
                if (resource != null && resource.Count > 0)
                {
                    // Contains is an ordinal, case-sensitive match, so searching "pdf" does not
                    // match "A.PDF".
                    foreach (var item in resource.Where(a => a.FileName.Contains(seach)).ToList())
                    {
                        var info = new FileInfos
                        {
                            FileName = item.FileName,
                            FilePath = item.Id,
                            FileSize = FileHelp.GetFileSize(item.FileSize),
                            FileExt = FileHelp.GetFileExt(item.FileName),
                            LastTime = item.UploadTime
                        };
                        infoList.Add(info);
                    }
                }
                this.dgTP.Dispatcher.Invoke(() =>
                {
                    this.dgTP.Items.Refresh();
                });
            }
        }
        private void FileDownLoad(string seach)
        {
            var files = FileHelp.GetFileList(filePath);
            if (!String.IsNullOrEmpty(seach))
            {
                files = files.Where(a => a.FileName.Contains(seach)).ToList();
            }
            // A new list is assigned on each call, so this grid needs no Items.Refresh.
            this.dgDo.ItemsSource = files;
        }
        /// <summary>
        /// Clicking a tab header reloads that tab using the current search text.
        /// </summary>
        private void tbiTP_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var seach = SeachValue.Text;
            this.LoadFileMethod(seach);
        }
        private void tbiDo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var seach = SeachValue.Text;
            this.FileDownLoad(seach);
        }
        private void miSMSC_Click(object sender, RoutedEventArgs e)
        {
            CodeImg img = new CodeImg(this.user.OrgInfoId, this.user.OrgInfoName);
            img.ShowDialog();
        }

        /// <summary>
        /// Empty search text does nothing here, so it does not clear an earlier filter. A non-empty
        /// value filters both grids.
        /// </summary>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            var seach = SeachValue.Text;
            if (!String.IsNullOrEmpty(seach))
            {
                LoadFileMethod(seach);
                FileDownLoad(seach);
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Tab 0 is the server list (dgTP) and tab 1 is the local list (dgDo).
            var index = this.tabControl1.SelectedIndex;
            if (index == 0)
            {
                List<string> ids = new List<string>();
                for (int i = 0; i < this.dgTP.Items.Count; i++)
                {
                    DataGridRow row = (DataGridRow)this.dgTP.ItemContainerGenerator.ContainerFromIndex(i);
                    // In dgTP the checkbox sits in column 1 and its Tag holds the server Id. In
                    // dgDo it is column 0 and the Tag holds the file path.
                    CheckBox chkTP = (CheckBox)this.dgTP.Columns[1].GetCellContent(row);
                    if (chkTP.IsChecked.Value)
                    {
                        ids.Add(chkTP.Tag.ToString());
                    }
                }
                if (ids.Count == 0)
                {
                    MessageBox.Show("未选择删除项！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (ids.Count > 0)
                {
                    var success = true;
                    foreach (var item in ids)
                    {
                        if (!String.IsNullOrEmpty(item))
                        {
                            var model = new FindModel
                            {
                                Id = item
                            };
                            // Ids are deleted one request at a time, and each request blocks on
                            // .Result.
                            var backData = JsonHelper.ToObject<ApiResult<bool>>(ClientHelp.TryPostAsync("api/T_OssStoreFilesObject/SingedDeleteOssStoreFiles", model, "").Result);
                            // Stops at the first file the server reports as not deleted, and the
                            // ids after it are not sent. A non-zero code is passed over; either
                            // failure leaves out the success message.
                            success = success && backData.Code == 0;
                            if (backData.Code == 0 && !backData.Data)
                            {
                                MessageBox.Show(backData.Message, "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                                success = false;
                                break;
                            }
                        }
                    }
                    var seach = SeachValue.Text;
                    // The grid is reloaded even after a failure, so it shows what actually remains
                    // on the server.
                    LoadFileMethod(seach);
                    if (success)
                    {
                        MessageBox.Show("删除成功！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            if (index == 1)
            {
                List<string> paths = new List<string>();
                for (int i = 0; i < this.dgDo.Items.Count; i++)
                {
                    DataGridRow row = (DataGridRow)this.dgDo.ItemContainerGenerator.ContainerFromIndex(i);
                    CheckBox chk = (CheckBox)dgDo.Columns[0].GetCellContent(row);
                    if (chk.IsChecked.Value)
                    {
                        paths.Add(chk.Tag.ToString());
                    }
                }
                if (paths.Count == 0)
                {
                    MessageBox.Show("未选择删除项！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (paths.Count > 0)
                {
                    foreach (var item in paths)
                    {
                        // Paths that have already disappeared are skipped silently, and the
                        // success message below is shown anyway.
                        if (File.Exists(item))
                        {
                            File.Delete(item);
                        }
                    }
                    var seach = SeachValue.Text;
                    FileDownLoad(seach);
                    MessageBox.Show("删除成功！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private void btnTPSelect_Checked(object sender, RoutedEventArgs e)
        {
            var cb = (CheckBox)sender;
            // The Checked and Unchecked handlers both pass the header box's current state, so
            // toggling it sets every row to match.
            TPCheck(dgTP, cb.IsChecked.Value);
        }

        private void btnTPSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            var cb = (CheckBox)sender;
            TPCheck(dgTP, cb.IsChecked.Value);
        }
        private void TPCheck(DataGrid dg, bool check)
        {
            // The column of the selection checkbox differs between the two grids, as in
            // btnDelete_Click.
            int column = dg == dgDo ? 0 : 1;
            for (int i = 0; i < dg.Items.Count; i++)
            {
                DataGridRow row = (DataGridRow)dg.ItemContainerGenerator.ContainerFromIndex(i);
                CheckBox checkTP = (CheckBox)dg.Columns[column].GetCellContent(row);
                checkTP.IsChecked = check;
            }
        }
        /// <summary>
        /// 资源附件打印
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void linkTPFileNameClick(object sender, RoutedEventArgs e)
        {
            Uri uri = ((System.Windows.Documents.Hyperlink)e.OriginalSource).NavigateUri;
            // The link's NavigateUri carries the record Id. OriginalString returns the exact text
            // it was built from, so it can be compared with Id.
            string fileid = uri.OriginalString;
            if (resource != null && resource.Count > 0)
            {
                var resourceModel = resource.Where(a => a.Id == fileid).FirstOrDefault();
                if (resourceModel != null)
                {
                    // OssDownFile saves into filePath under FileName, so FileDoc can then resolve
                    // the bare name inside the same folder.
                    if (OssHelp.OssDownFile(resourceModel.OssFileObjectKey, resourceModel.FileName))
                    {
                        MessageBox.Show("下载成功！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                        FileDoc(resourceModel.FileName);
                    }
                    else
                    {
                        MessageBox.Show("网络异常下载失败！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
        }

        private void btnTPDel_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null && button.Tag != null)
            {
                var id = button.Tag.ToString();
                if (!String.IsNullOrEmpty(id))
                {
                    var model = new FindModel
                    {
                        Id = id
                    };
                    var backData = JsonHelper.ToObject<ApiResult<bool>>(ClientHelp.TryPostAsync("api/T_OssStoreFilesObject/SingedDeleteOssStoreFiles", model, "").Result);
                    // The list is reloaded only when the server confirms the delete. Otherwise no
                    // message is shown.
                    if (backData.Code == 0 && backData.Data)
                    {
                        var seach = SeachValue.Text;
                        LoadFileMethod(seach);
                        MessageBox.Show("删除成功！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else
                {
                    MessageBox.Show("文件不存在！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private void btnDoDel_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null && button.Tag != null)
            {
                var path = button.Tag.ToString();
                // Tag holds the full local path taken from FileHelp.GetFileList.
                if (File.Exists(path))
                {
                    File.Delete(path);
                    var seach = SeachValue.Text;
                    FileDownLoad(seach);
                    MessageBox.Show("删除成功！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("文件不存在！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }
        /// <summary>
        /// 本地文档打印
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void linkDOFileNameClick(object sender, RoutedEventArgs e)
        {
            Uri uri = ((System.Windows.Documents.Hyperlink)e.OriginalSource).NavigateUri;
            // LocalPath is a full path. Path.Combine returns an absolute second argument
            // unchanged, so FileDoc receives this path as it is and still checks that it lies
            // inside the folder.
            string path = uri.LocalPath;
            FileDoc(path);
        }

        private void FileDoc(string docName)
        {
            // Accepts only paths that resolve inside the download folder. For example, with
            // filePath "D:\dl" and name "..\x.txt", fullPath becomes "D:\x.txt"; this does not
            // start with "D:\dl\", so it is rejected.
            var baseDir = System.IO.Path.GetFullPath(filePath);
            var fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir, docName));
            // Adding the trailing separator stops a sibling folder such as "D:\dl2" from passing
            // the prefix test for "D:\dl". The comparison ignores case, as Windows paths do.
            var basePrefix = baseDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())
                ? baseDir
                : baseDir + System.IO.Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show("文件不存在！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // UseShellExecute opens the file with the application Windows associates with its
            // extension.
            var info = new ProcessStartInfo
            {
                FileName = fullPath,
                UseShellExecute = true
            };
            Process.Start(info);
        }

        private void chkDO_Checked(object sender, RoutedEventArgs e)
        {
            var cb = (CheckBox)sender;
            TPCheck(dgDo, cb.IsChecked.Value);
        }

        private void chkDO_Unchecked(object sender, RoutedEventArgs e)
        {
            var cb = (CheckBox)sender;
            TPCheck(dgDo, cb.IsChecked.Value);
        }

        private void miQHYH_Click(object sender, RoutedEventArgs e)
        {
            // The login window is created before this window closes, so another window already
            // exists when this one goes away.
            var frm = new UserLogin(false);
            // GetWindow(this) returns this window itself. Closing it runs OnClosed, which removes
            // the message subscription.
            Window.GetWindow(this).Close();
            frm.Show();
        }

        private void miTC_Click(object sender, RoutedEventArgs e)
        {
            // Closing also goes through OnClosed, which removes the SMSCHandler subscription.
            this.Close();
        }
    }
}
