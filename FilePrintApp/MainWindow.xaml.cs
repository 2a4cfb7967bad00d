/*
 * Shows two lists in one window: files stored on the server for the signed-in user's organisation
 * (dataGrid1) and files in the local download folder (dataGrid2). LoadFileMethod posts the
 * organisation id to the server and keeps the returned records in the static resource list. The
 * download link and the delete actions later map grid values back to those records by Id.
 * FileDownLoad lists the download folder instead. Both lists are filtered by the text in
 * SeachValue, and every delete reloads its own grid. Each server call waits on .Result, so the UI
 * thread is held until the reply arrives.
 */
using FilePrintApp.Aop;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Elnonex.AutoPrint.Veltevik.Core;
using Elnonex.AutoPrint.Veltevik.Core.Entitys;
using Elnonex.AutoPrint.Veltevik.Core.VO;

namespace FilePrintApp
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Read by LoadFileMethod for OrgInfoId and by Button_Click for the organisation id and
        /// name.
        /// </summary>
        private CurrentUser user { get; set; }
        /// <summary>
        /// Static, so one copy is shared by every MainWindow instance. It holds the last server
        /// list that LoadFileMethod received, and OnHyerlinkClick1 looks files up in it.
        /// </summary>
        private static List<T_OssStoreFilesObject> resource = null;
        public MainWindow(CurrentUser _user)
        {
            InitializeComponent();
            user = _user;
            // user is read here before any null check, so the constructor needs a non-null user;
            // LoadFileMethod's own null check comes later.
            if(!string.IsNullOrEmpty(user.OrgInfoName))
            {
                this.Title = user.OrgInfoName + "-光速传文";
            }
            else
            {
                this.Title = "光速传文";
            }
            // Clears any list kept by an earlier window, so lookups cannot match records from that
            // window before this window's first fetch.
            resource = null;
            // PageLoad runs before OssHelp.LoadOssParm, so the first server list and the local
            // list are both filled before the storage parameters are loaded.
            PageLoad();
            OssHelp.LoadOssParm();
        }
        public void PageLoad()
        {
            string tempFile = ConfigHelper.DownloadPath;
            // Creates the folder so FileHelp.GetFileList has a directory to read on first run.
            if (!Directory.Exists(tempFile))
            {
                Directory.CreateDirectory(tempFile);
            }
            // An empty string means no filter, so both grids start with every file.
            LoadFileMethod("");
            FileDownLoad("");
        }

        /// <summary>
        /// The link's NavigateUri text is treated as a record Id. It is matched against resource,
        /// so nothing happens before LoadFileMethod has filled that list or when no record has that
        /// Id.
        /// </summary>
        private void OnHyerlinkClick1(object sender, RoutedEventArgs e)
        {
            Uri uri = ((Hyperlink)e.OriginalSource).NavigateUri;
            string fileid = uri.OriginalString;
            if(resource!=null && resource.Count>0)
            {
                T_OssStoreFilesObject tObj = resource.Where(a => a.Id == fileid).FirstOrDefault();
                if(tObj!=null)
                {
                    // Downloads by the stored object key and saves under the record's file name;
                    // the bool result picks the message.
                    if(OssHelp.OssDownFile(tObj.OssFileObjectKey, tObj.FileName))
                    {
                        MessageBox.Show("下载成功！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("网络异常下载失败！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
        }

        /// <summary>
        /// Opens a file dialog at the download folder. CheckFileExists and ValidateNames are off so
        /// the placeholder file name does not block the dialog.
        /// </summary>
        private void OnHyerlinkClick2(object sender, RoutedEventArgs e)
        {
            string tempFile = ConfigHelper.DownloadPath;
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "选择文件",
                Filter = "所有文件(*.*)|*.*",
                FileName = "选择文件夹.",
                FilterIndex = 1,
                ValidateNames = false,
                CheckFileExists = false,
                CheckPathExists = true,
                InitialDirectory = tempFile,
            };

            openFileDialog.ShowDialog();
        }
        
        private void FileDeleteClick1(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                if (button.Tag == null)
                    return;
                // The Tag holds a server record Id.
                string fileId = button.Tag.ToString();
                if (!string.IsNullOrEmpty(fileId))
                {
                    FindModel findModel = new FindModel() { Id = fileId };
                    ApiResult<bool> ret = JsonHelper.ToObject<ApiResult<bool>>(ClientHelp.TryPostAsync($"api/T_OssStoreFilesObject/SingedDeleteOssStoreFiles", findModel, "").Result);
                    // Only a Code of 0 with Data true reloads the grid and shows a message; any
                    // other reply shows nothing.
                    if (ret.Code == 0 && ret.Data)
                    {
                        string _seach = SeachValue.Text;
                        // Reloads with the current search text so the visible filter is kept.
                        LoadFileMethod(_seach);
                        MessageBox.Show("删除成功！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else
                {
                    MessageBox.Show("文件不存在！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private void FileDeleteClick2(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                if (button.Tag == null)
                    return;
                // In the local grid the Tag holds the full path of the file.
                string filename = button.Tag.ToString();
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                    string _seach = SeachValue.Text;
                    FileDownLoad(_seach);
                    MessageBox.Show("删除成功！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("文件不存在！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Opens a CodeImg window for the user's organisation.
            CodeImg codeImg = new CodeImg(user.OrgInfoId,user.OrgInfoName);
            codeImg.Show();
        }
        //本机文件刷新
        private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string _seach = SeachValue.Text;
            FileDownLoad(_seach);
        }

        /// <summary>
        /// Lists the local download folder. string.Contains is ordinal and case-sensitive, so "rep"
        /// matches "report.pdf" but not "Report.pdf".
        /// </summary>
        private void FileDownLoad(string seach)
        {
            List<FileInfos> fileInfos = FileHelp.GetFileList(ConfigHelper.DownloadPath);
            if (!string.IsNullOrEmpty(seach))
            {
                fileInfos = fileInfos.Where(a => a.FileName.Contains(seach)).ToList();
            }
            dataGrid2.ItemsSource = fileInfos;
        }

        //传文文件刷新
        private void Label_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            string _seach = SeachValue.Text;
            LoadFileMethod(_seach);
        }
        private void LoadFileMethod(string seach)
        {
            // A missing user stops the fetch, and both the grid and resource keep their old
            // contents.
            if (user == null)
            {
                MessageBox.Show("用户信息失效请重新登录！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            FindModel findModel = new FindModel() { Id = user.OrgInfoId };
            ApiResult<List<T_OssStoreFilesObject>> ret = JsonHelper.ToObject<ApiResult<List<T_OssStoreFilesObject>>>(ClientHelp.TryPostAsync($"api/T_OssStoreFilesObject/GetOssStoreFilesObjects", findModel, "").Result);
            // On a non-zero Code both resource and dataGrid1 stay as they were.
            if (ret.Code == 0)
            {
                // resource takes the full, unfiltered list before the search filter runs, so links
                // still resolve for rows hidden by an earlier search. A null Data clears the grid
                // to an empty list.
                resource = ret.Data;
                List<FileInfos> fileInfos = new List<FileInfos>();
                if (resource != null && resource.Count > 0)
                {
                    foreach (T_OssStoreFilesObject item in resource)
                    {
                        FileInfos fileInfo = new FileInfos()
                        {
                            FileName = item.FileName,
                            FilePath = item.Id,
                            FileSize = FileHelp.GetFileSize(item.FileSize),
                            FileExt = FileHelp.GetFileExt(item.FileName),
                            LastTime = item.UploadTime,
                        };
                        fileInfos.Add(fileInfo);
                    }
                }
                if (!string.IsNullOrEmpty(seach))
                {
                    fileInfos = fileInfos.Where(a => a.FileName.Contains(seach)).ToList();
                }
                dataGrid1.ItemsSource = fileInfos;
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            string _seach = SeachValue.Text;
            // An empty search box does nothing here. Showing the full lists again needs the
            // refresh labels.
            if (!string.IsNullOrEmpty(_seach))
            {
                LoadFileMethod(_seach);
                FileDownLoad(_seach);
            }
        }

        private void CheckBox_Click1(object sender, RoutedEventArgs e)
        {
            // Copies the header checkbox state into column 0 of every row. That column's cell
            // content must be a CheckBox, or the cast throws.
            CheckBox chk = (CheckBox)sender;
            for (int i = 0; i < dataGrid1.Items.Count; i++)
            {
                DataGridRow dataGridRow = (DataGridRow)dataGrid1.ItemContainerGenerator.ContainerFromIndex(i);
                CheckBox checkBox = (CheckBox)dataGrid1.Columns[0].GetCellContent(dataGridRow);
                checkBox.IsChecked = chk.IsChecked;
            }
        }

        private void CheckBox_Click2(object sender, RoutedEventArgs e)
        {
            CheckBox chk = (CheckBox)sender;
            for (int i = 0; i < dataGrid2.Items.Count; i++)
            {
                DataGridRow dataGridRow = (DataGridRow)dataGrid2.ItemContainerGenerator.ContainerFromIndex(i);
                CheckBox checkBox = (CheckBox)dataGrid2.Columns[0].GetCellContent(dataGridRow);
                checkBox.IsChecked = chk.IsChecked;
            }
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            // Tab 0 holds the server files and tab 1 the local files; any other index does
            // nothing.
            int selectedIndex = tabControl1.SelectedIndex;
            if (selectedIndex == 0)
            {
                List<string> fileIds = new List<string>();
                for (int i = 0; i < dataGrid1.Items.Count; i++)
                {
                    DataGridRow dataGridRow = (DataGridRow)dataGrid1.ItemContainerGenerator.ContainerFromIndex(i);
                    CheckBox checkBox = (CheckBox)dataGrid1.Columns[0].GetCellContent(dataGridRow);
                    if (checkBox.IsChecked == true)
                    {
                        // In the server grid a row checkbox's Tag is the record Id sent to the
                        // delete endpoint.
                        fileIds.Add(checkBox.Tag.ToString());
                    }
                }
                if (fileIds.Count == 0)
                {
                    MessageBox.Show("未选择删除项！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (fileIds.Count > 0)
                {
                    // The loop stops at the first record whose delete comes back with Code 0 and
                    // Data false, after showing the server's message. Ids after it are not sent. A
                    // record whose Code is non-zero is passed over and the loop goes on. Either
                    // failure leaves out the success message.
                    bool success = true;
                    foreach (string fileId in fileIds)
                    {
                        if (!string.IsNullOrEmpty(fileId))
                        {
                            FindModel findModel = new FindModel() { Id = fileId };
                            ApiResult<bool> ret = JsonHelper.ToObject<ApiResult<bool>>(ClientHelp.TryPostAsync($"api/T_OssStoreFilesObject/SingedDeleteOssStoreFiles", findModel, "").Result);
                            if (ret.Code == 0)
                            {
                                if (!ret.Data)
                                {
                                    MessageBox.Show($"{ret.Message}", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                                    success = false;
                                    break;
                                }
                            }
                            else
                            {
                                success = false;
                            }
                        }
                    }
                    string _seach = SeachValue.Text;
                    // The reload runs even after a failure, so the grid shows whichever deletes
                    // went through.
                    LoadFileMethod(_seach);
                    if (success)
                    {
                        MessageBox.Show("删除成功！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    return;
                }
            }
            else if (selectedIndex == 1)
            {
                List<string> fileIds = new List<string>();
                for (int i = 0; i < dataGrid2.Items.Count; i++)
                {
                    DataGridRow dataGridRow = (DataGridRow)dataGrid2.ItemContainerGenerator.ContainerFromIndex(i);
                    CheckBox checkBox = (CheckBox)dataGrid2.Columns[0].GetCellContent(dataGridRow);
                    if (checkBox.IsChecked == true)
                    {
                        // In the local grid a row checkbox's Tag is a full file path.
                        fileIds.Add(checkBox.Tag.ToString());
                    }
                }
                if (fileIds.Count == 0)
                {
                    MessageBox.Show("未选择删除项！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (fileIds.Count > 0)
                {
                    foreach (string filename in fileIds)
                    {
                        // Paths that no longer exist are skipped, and the success message is shown
                        // anyway.
                        if (File.Exists(filename))
                        {
                            File.Delete(filename);
                        }
                    }
                    string _seach = SeachValue.Text;
                    // Reloads the local list with the current filter so deleted files leave the
                    // grid.
                    FileDownLoad(_seach);
                    MessageBox.Show("删除成功！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }
        }
    }
}
