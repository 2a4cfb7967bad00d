/*
 * A window that fetches the current organisation's stored files from a remote API, lists them in a
 * grid, filters them by file name, and downloads either the selected row or all checked rows.
 * LoadFileMethod refills infoList, which is the same list the grid is bound to, and then refreshes
 * the grid. Both download handlers pass each chosen item to Down. Down fetches the file through
 * OssHelp and, if that succeeds, appends the item to the shared ConfigHelper.FileInfos and saves
 * that list to data.xml. Use the constructor that takes a CurrentUser, because loading and logging
 * both read user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using FilePrintApp.Aop;
using Elnonex.AutoPrint.Veltevik.Core;
using Elnonex.AutoPrint.Veltevik.Core.Entitys;
using Elnonex.AutoPrint.Veltevik.Core.VO;

namespace FilePrintApp
{
    /// <summary>
    /// NetDownFrm.xaml 的交互逻辑
    /// </summary>
    public partial class NetDownFrm : Window
    {
        public static string Token { get; set; }
        CurrentUser user = null;
        List<T_OssStoreFilesObject> infoList = new List<T_OssStoreFilesObject>();
        /// <summary>
        /// Starts true, so the first CheckDown call hides the download controls and the second call
        /// shows them again.
        /// </summary>
        bool mIsDown = true;
        public NetDownFrm()
        {
            InitializeComponent();
        }
        public NetDownFrm(CurrentUser _user) : this()
        {
            user = _user;
            dgTP.LoadingRow += DgTP_LoadingRow;
            // infoList is a plain List with no change notification, so later loads refill it in
            // place and call Items.Refresh instead of replacing ItemsSource.
            dgTP.ItemsSource = infoList;
            // An empty search string loads every returned file without filtering.
            LoadFileMethod("");
        }

        private void DgTP_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers show 1-based positions: the row at index 0 shows 1.
            e.Row.Header = e.Row.GetIndex() + 1;
        }
        /// <summary>
        /// 远程加载所有文档
        /// </summary>
        private void LoadFileMethod(string seach)
        {
            if (user == null)
            {
                MessageBox.Show("用户信息失效请重新登录！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            var model = new FindModel { Id = user.OrgInfoId };
            // The body carries the user's organisation id. Reading .Result below blocks until the
            // post completes, and a failure in the request or in parsing is caught and shown by
            // the catch block.
            var result = ClientHelp.TryPostAsync("api/T_OssStoreFilesObject/GetOssStoreFilesObjects?nDay=2", model, string.Empty);
            try
            {
                var info = JsonHelper.ToObject<ApiResult<List<T_OssStoreFilesObject>>>(result.Result);
                // A null result or a non-zero Code leaves the current list and grid unchanged.
                if (info != null && info.Code == 0)
                {
                    infoList.Clear();
                    if (info.Data != null && info.Data.Count > 0)
                    {
                        // string.Contains is case-sensitive. Filtered and unfiltered results are
                        // both sorted newest upload first.
                        if (!string.IsNullOrEmpty(seach))
                        {
                            var infoDatas = from a in info.Data.Where(a => a.FileName.Contains(seach))
                                            orderby a.UploadTime descending
                                            select a;
                            foreach (var item in infoDatas)
                            {
                                // Phone numbers are masked before they reach the grid.
                                item.UpLoadUserPhone = HidePhone(item.UpLoadUserPhone);
                            }
                            infoList.AddRange(infoDatas);
                        }
                        else
                        {
                            var infoDatas = from t in info.Data
                                            orderby t.UploadTime descending
                                            select t;
                            foreach (var item in infoDatas)
                            {
                                item.UpLoadUserPhone = HidePhone(item.UpLoadUserPhone);
                            }
                            infoList.AddRange(infoDatas);
                        }
                    }
                    // Refresh is needed because the grid gets no notice when infoList is cleared
                    // and refilled.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        dgTP.Items.Refresh();
                    }));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "数据获取失败", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnTPSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            var _btn = (CheckBox)sender;
            // The checked and unchecked handlers both pass the sender's new state, so TPCheck
            // either sets or clears the box on every row.
            TPCheck(dgTP, _btn.IsChecked.Value);
        }

        private void btnTPSelect_Checked(object sender, RoutedEventArgs e)
        {
            var _btn = (CheckBox)sender;
            TPCheck(dgTP, _btn.IsChecked.Value);
        }

        private void TPCheck(DataGrid dg, bool check)
        {
            // Row virtualisation is off in the XAML, since the row checkboxes are bound to no data:
            // every row keeps its container, also when scrolled out of view.
            for (int i = 0; i < dgTP.Items.Count; i++)
            {
                var row = (DataGridRow)dg.ItemContainerGenerator.ContainerFromIndex(i);
                ((CheckBox)dg.Columns[0].GetCellContent(row)).IsChecked = check;
            }
        }

        private bool DownFile(string key, string file)
        {
            // file is the local target name from OssHelp.DownFileName. On failure a warning is
            // shown, and false tells Down not to add the item to the list.
            if (!OssHelp.OssDownFile(key, file))
            {
                MessageBox.Show("网络异常下载失败！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            LogTools.Logger.Info(string.Format("用户[{0}]：下载[{1}]成功,Key[{2}]", user.OrgInfoName, file, key));
            return true;
        }


        private void CheckDown()
        {
            // Flips the flag and applies it to the download button, the search button and the grid
            // together.
            mIsDown = !mIsDown;
            this.btnDown.Visibility = mIsDown ? Visibility.Visible : Visibility.Hidden;
            this.btnSelect.Visibility = mIsDown ? Visibility.Visible : Visibility.Hidden;
            this.dgTP.Visibility = mIsDown ? Visibility.Visible : Visibility.Hidden;
        }


        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            // Hides the buttons and grid while the loop runs; the second CheckDown after the loop
            // shows them again.
            CheckDown();
            try
            {
                for (int i = 0; i < dgTP.Items.Count; i++)
                {
                    var rowT = (DataGridRow)dgTP.ItemContainerGenerator.ContainerFromIndex(i);
                    // Reads the state of the CheckBox in column 0 of each row, which depends on
                    // every row container existing.
                    var check = ((CheckBox)dgTP.Columns[0].GetCellContent(rowT)).IsChecked.Value;

                    if (check)
                    {
                        // Add takes the same lock again inside Down. A C# lock can be re-entered
                        // on the same thread, so this does not block.
                        lock (ConfigHelper.Lock)
                        {
                            var obj = (T_OssStoreFilesObject)rowT.DataContext;
                            Down(obj);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, so checked rows after the failing one are not
                // downloaded. The message is shown and the inner exception is logged.
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                LogTools.Logger.Error(ex.InnerException);
            }
            CheckDown();
            OssHelp.Down();
        }

        private void Down(T_OssStoreFilesObject obj)
        {
            if (obj != null)
            {
                // A failed download shows a warning and the item is not added to the queue.
                if (DownFile(obj.OssFileObjectKey, OssHelp.DownFileName(obj)))
                {
                    Add(obj);
                }
                OssHelp.Down();
            }
        }


        /// <summary>
        /// 添加到列表环境下
        /// </summary>
        private void Add(T_OssStoreFilesObject fileObj)
        {
            lock (ConfigHelper.Lock)
            {
                // Each add rewrites the whole list to data.xml in the current working directory.
                // Doing this inside the lock keeps other holders of the lock from changing the
                // list during serialization.
                ConfigHelper.FileInfos.Add(fileObj);
                XmlSerializerHelper.XmlSerializer(ConfigHelper.FileInfos, Directory.GetCurrentDirectory() + "\\data.xml");
            }
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            // The search text is trimmed, so input made only of spaces behaves like an empty
            // search and loads everything.
            LoadFileMethod(this.SeachValue.Text.Trim());
        }
        /// <summary>
        /// 隐藏电话
        /// </summary>
        string HidePhone(string phone)
        {
            if (string.IsNullOrEmpty(phone)) return "";
            // Only 11-character values are masked, e.g. 12345678901 becomes 123*****901 (the first
            // three and last three characters are kept). Null or empty input gives an empty
            // string, and any other length is returned unchanged.
            if (phone.Length == 11)
            {
                return phone.Substring(0, 3) + "*****" + phone.Substring(8, 3);
            }
            return phone;
        }

        private void btnTPDwon_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem is null when no row is selected, and Down then does nothing.
            var obj = (this.dgTP.SelectedItem as T_OssStoreFilesObject);
            Down(obj);
        }
    }
}
