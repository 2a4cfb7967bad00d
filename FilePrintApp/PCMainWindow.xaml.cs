/*
 * Lists the files in the download folder in a grid, adds the uploader and a masked phone from the
 * saved file records, and deletes or opens them. The constructor attaches handlers to push and
 * download events. A pushed file is downloaded and recorded, and each event reloads the list.
 * FileDownLoad builds the list under ConfigHelper.Lock, which Add and Del also take, then posts
 * the grid refill to the UI thread. Closing or minimizing only hides the window to a tray icon. A
 * real exit goes through the tray menu, and UnInit detaches the handlers on exit or on a real
 * close.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using FilePrintApp.Aop;
using Elnonex.AutoPrint.Veltevik.Core;
using Elnonex.AutoPrint.Veltevik.Core.Entitys;


namespace FilePrintApp
{
	/// <summary>
	/// PCMainWindow.xaml 的交互逻辑
	/// </summary>
	public partial class PCMainWindow : Window
	{
		/// <summary>
		/// Logged-in user from the constructor. It supplies OrgInfoId for the QR strings and is
		/// passed to the QR, download and user dialogs.
		/// </summary>
		private CurrentUser user;
		/// <summary>
		/// Grid source. AddItem changes it only on the UI thread.
		/// </summary>
		private ObservableCollection<FileInfos> infoList = new ObservableCollection<FileInfos>();
		private WindowState ws;
		/// <summary>
		/// Window state captured in the constructor. Restoring from the tray sets this state, not
		/// the state in use when the window was hidden.
		/// </summary>
		private WindowState wsl;

		/// <summary>
		/// Help page that GoLink opens through explorer.
		/// </summary>
		string mLink = "http://help.example/veltevik/help.html#dlsm";
		private System.Windows.Forms.NotifyIcon notifyIcon;//声明托盘对象

		public PCMainWindow()
		{
			InitializeComponent();
			dgTP.ItemsSource = infoList;
			lblFWRX.Content = ConfigHelper.GetAppConfig("FWRX");
		}

		/// <summary>
		/// The handlers are attached before OssHelp.Subscribe, so pushes delivered after
		/// subscribing find them in place.
		/// </summary>
		public PCMainWindow(CurrentUser _user) : this()
		{
			user = _user;
			wsl = this.WindowState;
			Init();
			PageLoad();
			ConfigHelper.WXQr = ServerData.WXQRStr(user.OrgInfoId);
			ConfigHelper.DDQr = ServerData.DDQRStr(user.OrgInfoId);
			SoftUpdate.SMSCHandler += SoftUpdate_SMSCHandler;
			SoftUpdate.DeleteHandler += SoftUpdate_DeleteHandler;
			OssHelp.DownHandler += Frm_DownHandler;
			// Times LoadOssParm and Subscribe together for the log line below.
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			OssHelp.LoadOssParm();
			OssHelp.Subscribe(user);
			stopwatch.Stop();
			LogTools.Logger.Info($"OssHelp.LoadOssParm 和 OssHelp.Subscribe时间 {stopwatch.ElapsedMilliseconds.ToString()}");
			// DesktopNotes is split on '>': the part before it goes to lblFWRX and the part after
			// it, if any, to lblMainText. It stays null when the notes could not be fetched, and
			// the labels then keep their text.
			string[] strSplit = ConfigHelper.DesktopNotes?.Split('>');
			if (strSplit != null)
			{
				lblFWRX.Content = strSplit[0];
				if (strSplit.Length > 1)
				{
					lblMainText.Content = strSplit[1];
				}
			}
		}

		/// <summary>
		/// The sender carries a JSON string array. Any array that parses triggers a full reload
		/// from disk, and its contents are not read here.
		/// </summary>
		private void SoftUpdate_DeleteHandler(object sender, EventArgs e)
		{
			string[] result = JsonHelper.ToObject<string[]>((string)sender);
			if(result != null)
			{
				FileDownLoad("");
			}
		}

		/// <summary>
		/// Sets the title with the version, shows the organisation name, hooks row numbering,
		/// builds the tray icon and shows the gray search placeholder. menInfo_Click runs it again
		/// after undoing the icon and handler.
		/// </summary>
		private void Init()
		{
			this.Title = $"光速传文>轻松印 :{SoftUpdate.CurrentVersion}";
			if (!string.IsNullOrEmpty(user.OrgInfoName))
			{
				lblHead.Content = user.OrgInfoName;
				miHead.Header = $"▼欢迎您:{user.OrgInfoName.Trim()}";
			}
			dgTP.LoadingRow += DgTP_LoadingRow;
			icon();
			// The same literal that FileDownLoad treats as an empty search and LostFocus restores.
			SeachValue.Text = "请输入文件名/上传人";
			SeachValue.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Gray);
		}
		//row 设置序号
		private void DgTP_LoadingRow(object sender, DataGridRowEventArgs e)
		{
			// One-based numbering: the row at index 0 shows 1.
			e.Row.Header = e.Row.GetIndex() + 1;
			e.Row.MouseEnter += Row_MouseEnter;
			e.Row.MouseLeave += Row_MouseLeave;
		}

		/// <summary>
		/// Detaching here stops the shared events from calling into a closed window.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			UnInit();
			base.OnClosed(e);
		}

		/// <summary>
		/// The folder must exist before FileHelp.GetFileList reads it.
		/// </summary>
		public void PageLoad()
		{
			if (!Directory.Exists(ConfigHelper.DownloadPath))
			{
				Directory.CreateDirectory(ConfigHelper.DownloadPath);
			}
			FileDownLoad("");
		}

		/// <summary>
		/// Sorts the files newest first by LastTime. It takes the uploader name and masked phone
		/// from the first record whose OssHelp.DownFileName equals the file name, then filters by
		/// case-sensitive substring. The phone is matched in masked form, so a search for the
		/// hidden middle digits of 13812345678 finds nothing.
		/// </summary>
		private void FileDownLoad(string seach)
		{
			// A search equal to the placeholder means no filter.
			if ("请输入文件名/上传人" == seach)
			{
				seach = "";
			}
			// Add and Del take the same lock while they change FileInfos and rewrite data.xml, so
			// this loop never reads a list that is half changed.
			lock (ConfigHelper.Lock)
			{
				List<FileInfos> infosList = FileHelp.GetFileList(ConfigHelper.DownloadPath).OrderByDescending(t => t.LastTime).ToList();
				foreach (var item in infosList)
				{
					// The query is lazy, so Count and First each scan FileInfos again.
					var items = ConfigHelper.FileInfos.Where(t => OssHelp.DownFileName(t) == item.FileName);
					if (items != null && items.Count() > 0)
					{
						item.UpLoadUserName = items.First().UpLoadUserName;
						item.UpLoadUserPhone = HidePhone(items.First().UpLoadUserPhone);
					}
				}
				if (!string.IsNullOrEmpty(seach))
				{
					// A file is kept if any of the three fields contains the text. Because |
					// evaluates every operand, each operand checks its own field for null.
					infosList = infosList.Where(t => t.FileName.Contains(seach) | (t.UpLoadUserName != null && t.UpLoadUserName.Contains(seach)) | (t.UpLoadUserPhone != null && t.UpLoadUserPhone.Contains(seach))).ToList();
				}
				// BeginInvoke does not wait for the UI thread, so a push handled on a worker does not
				// hold the lock while the UI thread waits for it in Add or Del; posting inside the
				// lock keeps the refills in the order the lists were built.
				dgTP.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ParameterizedThreadStart(AddItem), infosList);
			}
		}

		/// <summary>
		/// Runs on the UI thread through the dispatcher. It clears and refills the grid, so the
		/// rows are numbered again by DgTP_LoadingRow.
		/// </summary>
		private void AddItem(object sourceFile)
		{
			infoList.Clear();
			foreach (FileInfos FileInfo in (sourceFile as List<FileInfos>))
			{
				infoList.Add(FileInfo);
			}
		}

		/// <summary>
		/// The sender is JSON for one stored file. It is downloaded and recorded, then the list
		/// reloads. The handler can run off the UI thread because FileDownLoad posts the grid
		/// update.
		/// </summary>
		private void SoftUpdate_SMSCHandler(object sender, EventArgs e)
		{
			var fileObj = JsonHelper.ToObject<T_OssStoreFilesObject>((string)sender);
			if(fileObj != null)
			{
				DownFile(fileObj);
				FileDownLoad("");
			}
		}

		/// <summary>
		/// Each addition rewrites the whole record list to data.xml in the current working
		/// directory.
		/// </summary>
		private void Add(T_OssStoreFilesObject fileObj)
		{
			lock (ConfigHelper.Lock)
			{
				ConfigHelper.FileInfos.Add(fileObj);
				XmlSerializerHelper.XmlSerializer(ConfigHelper.FileInfos, Directory.GetCurrentDirectory() + "\\data.xml");
			}
		}
		/// <summary>
		/// Removes every record whose download name matches, duplicates included. A null list
		/// leaves data.xml untouched.
		/// </summary>
		private void Del(string obj)
		{
			lock (ConfigHelper.Lock)
			{
				if (ConfigHelper.FileInfos != null)
				{
					ConfigHelper.FileInfos.RemoveAll(t => OssHelp.DownFileName(t) == obj);
					XmlSerializerHelper.XmlSerializer(ConfigHelper.FileInfos, Directory.GetCurrentDirectory() + "\\data.xml");
				}
			}
		}

		/// <summary>
		/// A record is added only when OssDownFile returns true, so a failed download leaves no
		/// record.
		/// </summary>
		private void DownFile(T_OssStoreFilesObject fileObj)
		{
			if(fileObj != null)
			{
				if (OssHelp.OssDownFile(fileObj.OssFileObjectKey, OssHelp.DownFileName(fileObj)))
				{
					Add(fileObj);
				}
			}
		}
		
		private void menQrCode_Click(object sender, RoutedEventArgs e)
		{
			ShowQr(this.Left + this.Width - 15, this.Top);
		}

		/// <summary>
		/// Ignores the window position it is given and puts the QR window at the top of the work
		/// area, 400 pixels from its right edge.
		/// </summary>
		private void ShowQr(double left,double top)
		{
			TopQrWindows.GetInstance(user).Left = System.Windows.SystemParameters.WorkArea.Width - 400;
			TopQrWindows.GetInstance(user).Top = 0;
			TopQrWindows.GetInstance(user).Show();
		}

		private void btnNetDown_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				DialogHelper.ShowDialog(new NetDownFrm(user));
			}
			catch (Exception ex)
			{
				LogTools.Logger.Error(ex.InnerException);
			}
			
		}

		/// <summary>
		/// Raised by OssHelp when a download finishes. It reloads the full list with no filter.
		/// </summary>
		private void Frm_DownHandler(object sender, EventArgs e)
		{
			FileDownLoad("");
		}

		private void btnSelect_Click(object sender, RoutedEventArgs e)
		{
			FileDownLoad(SeachValue.Text);
		}
		/// <summary>
		/// Collects the rows whose checkbox in column 0 is ticked. Each file is deleted, and if
		/// that throws, it is renamed within its folder and deleted under the new name. Its record
		/// is removed only if one of those succeeds.
		/// </summary>
		private void btnDelete_Click(object sender, RoutedEventArgs e)
		{
			List<FileInfos> sels = new List<FileInfos>();
			for (int i = 0; i < dgTP.Items.Count; i++)
			{
				// Row virtualisation is off in the XAML, since the row checkboxes are bound to no
				// data, so every row has its container here.
				DataGridRow drv = (DataGridRow)dgTP.ItemContainerGenerator.ContainerFromIndex(i);
				if ((dgTP.Columns[0].GetCellContent(drv) as CheckBox).IsChecked.Value)
				{
					sels.Add(drv.Item as FileInfos);
				}
			}
			if(sels.Count == 0)
			{
				MessageBox.Show("未选择删除项！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}
	
			if (sels.Count > 0 && MessageBox.Show("是否进行批量删除", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
			{
				bool success = true;
				foreach (var item in sels)
				{
					if (File.Exists(item.FilePath))
					{
						
						try
						{
							File.Delete(item.FilePath);
						}
						catch(Exception)
						{
							try
							{
								// The folder part plus FileName. For example, FilePath C:\d\x.tmp
								// with FileName x.pdf gives C:\d\x.pdf.
								var DesPath = item.FilePath.Substring(0, item.FilePath.LastIndexOf('\\') + 1) + item.FileName;
								// The overwrite flag replaces any file already at DesPath.
								File.Move(item.FilePath, DesPath, true);
								File.Delete(DesPath);
							}
							catch(Exception)
							{
								// The record stays, and no success message is shown, but the loop
								// still processes the other files.
								success = false;
								continue;
							}
						}
						Del(item.FileName);
					}
				}

				// The reload keeps the current search. A box still showing the placeholder counts
				// as no filter.
				string _seachValue = SeachValue.Text;
				FileDownLoad(_seachValue);
				if (success)
				{
					MessageBox.Show("删除成功！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
				}
			}
		}
		private void menSetup_Click(object sender, RoutedEventArgs e)
		{
			DialogHelper.ShowDialog(new EditFrm());
			// The list reloads with no filter once the modal settings dialog returns.
			FileDownLoad("");
		}
		private void linkDOFileNameClick(object sender, RoutedEventArgs e)
		{
			// The link's local path is taken as a name relative to DownloadPath.
			FileDoc((e.OriginalSource as System.Windows.Documents.Hyperlink).NavigateUri.LocalPath);
		}

		/// <summary>
		/// With UseShellExecute the file opens in the program associated with its type. Any failure
		/// is logged and shown to the user.
		/// </summary>
		private void FileDoc(string docName)
		{
			try
			{
				var Info = new ProcessStartInfo
				{
					FileName = Path.Combine(ConfigHelper.DownloadPath, docName),
					UseShellExecute = true
				};
				Process.Start(Info);
			}
			catch (System.Exception ex)
			{
				LogTools.Logger.Error(ex);
				MessageBox.Show(ex.Message, "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		private void menInfo_Click(object sender, RoutedEventArgs e)
		{
			UserFrm userForm = new UserFrm(user);
			DialogHelper.ShowDialog(userForm);
			if (userForm.IsOK)
			{
				// Init runs again to refresh the title and organisation name; the tray icon and the
				// LoadingRow handler it adds again replace the earlier ones.
				notifyIcon.Dispose();
				dgTP.LoadingRow -= DgTP_LoadingRow;
				Init();
			}
		}

		private void menEditPwd_Click(object sender, RoutedEventArgs e)
		{
			ResetPwd rdpwd = new ResetPwd();
			DialogHelper.ShowDialog(rdpwd);
			// On a confirmed password change, the window closes for real and the login window
			// opens.
			if (rdpwd.DialogResult.Value)
			{
				UserLogin login = new UserLogin();
				// Closed for real, so OnClosed drops the push subscriptions.
				Closing -= Window_Closing;
				Window.GetWindow(this).Close();
				notifyIcon.Dispose();//销毁托盘图标
				login.Show();
			}
		}
		private void menSwitchUser_Click(object sender, RoutedEventArgs e)
		{
			UserLogin login = new UserLogin(false);
			// Detaching Window_Closing lets Close go through, so OnClosed runs UnInit.
			Closing -= Window_Closing;
			Window.GetWindow(this).Close();
			notifyIcon.Dispose();//销毁托盘图标
			login.Show();
		}
		private void menExit_Click(object sender, RoutedEventArgs e)
		{

			// Only hides the window. The program keeps running in the tray.
			this.Hide();
		}
		private void btnTPSelect_Checked(object sender, RoutedEventArgs e)
		{
			CheckBox ckb = (CheckBox)sender;
			// The checked and unchecked handlers both pass the header box's new state to TPCheck.
			TPCheck(dgTP, ckb.IsChecked.Value);
		}

		private void btnTPSelect_Unchecked(object sender, RoutedEventArgs e)
		{
			CheckBox ckb = (CheckBox)sender;
			TPCheck(dgTP, ckb.IsChecked.Value);
		}
		/// <summary>
		/// Sets the column 0 checkbox in every row to the header state.
		/// </summary>
		private void TPCheck(DataGrid dg,bool check)
		{
			for (int i = 0; i < dg.Items.Count; i++)
			{
				DataGridRow drv = (DataGridRow)dg.ItemContainerGenerator.ContainerFromIndex(i);
				(dg.Columns[0].GetCellContent(drv) as CheckBox).IsChecked = check;
			}
		}
		/// <summary>
		/// Deletes the selected file with the same rename fallback as the batch delete. If both
		/// attempts fail, it reloads and returns with the record kept. A file that is already
		/// missing keeps its record too.
		/// </summary>
		private void btnTPDel_Click(object sender, RoutedEventArgs e)
		{
			var file = dgTP.SelectedItem as FileInfos;
			if(file != null)
			{
				if (MessageBox.Show($"是否删除{file.FileName}?", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
				{
					if (File.Exists(file.FilePath))
					{
						try
						{
							File.Delete(file.FilePath);
						}
						catch (Exception ex)
						{
							LogTools.Logger.Error(ex.InnerException);
							try
							{
								var DesPath = file.FilePath.Substring(0, file.FilePath.LastIndexOf('\\') + 1) + file.FileName;
								File.Move(file.FilePath, DesPath, true);
								File.Delete(DesPath);
							}
							catch (Exception ex1)
							{
								LogTools.Logger.Error(ex1.InnerException);
								FileDownLoad(SeachValue.Text);
								return;
							}						
						}
						try
						{
							Del(file.FileName);
						}
						catch (Exception ex)
						{
							LogTools.Logger.Error(ex.InnerException);
						}
					}
					FileDownLoad(SeachValue.Text);
				}
			}

		}

		private void menLink_Click(object sender, RoutedEventArgs e)
		{
			// Runs the launch off the UI thread so that starting explorer does not stall the
			// window.
			Task.Run(() =>
			{
				GoLink();
			});
		}

		private void GoLink()
		{
			try
			{
				System.Diagnostics.Process.Start("explorer.exe", mLink);
			}
			catch (Exception ex)
			{
				LogTools.Logger.Error(ex.InnerException);
			}
		}

		private void btnFileLoad_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The quotes keep a folder path with spaces as a single argument.
				System.Diagnostics.Process.Start("explorer.exe", "\"" + ConfigHelper.DownloadPath + "\"");
			}
			catch (Exception ex)
			{
				LogTools.Logger.Error(ex.InnerException);
			}
		}

		private void btnQr_Click(object sender, RoutedEventArgs e)
		{
			ShowQr(this.Left + this.Width - 15, this.Top);
		}

		/// <summary>
		/// Minimizing hides the window to the tray.
		/// </summary>
		private void Window_StateChanged(object sender, EventArgs e)
		{
			ws = this.WindowState;
			if (ws == WindowState.Minimized)
			{
				this.Hide();
			}
		}

		/// <summary>
		/// The icon file is loaded from the program folder. A balloon tip shows for 2000 ms, a
		/// double-click restores the window, and the menu offers maximise, refresh and exit.
		/// </summary>
		private void icon()
		{
			//设置托盘的各个属性
			notifyIcon = new System.Windows.Forms.NotifyIcon();
			notifyIcon.BalloonTipText = "光速传文";
			notifyIcon.Text = "光速传文";
			notifyIcon.Icon = new System.Drawing.Icon(AppDomain.CurrentDomain.BaseDirectory + "favicon .ico");//程序图标
			notifyIcon.Visible = true;
			//托盘气泡显示内容
			notifyIcon.ShowBalloonTip(2000);
			notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.NotifyIcon_MouseDoubleClick);

			//处理   显示主窗体、退出程序菜单
			System.Windows.Forms.ToolStripMenuItem sizemax = new System.Windows.Forms.ToolStripMenuItem("最大化");
			sizemax.Click += new EventHandler(SizeMax_Click);
			System.Windows.Forms.ToolStripMenuItem Refreshdata = new System.Windows.Forms.ToolStripMenuItem("刷新数据");
			Refreshdata.Click += new EventHandler(RefreshData_Click);
			System.Windows.Forms.ToolStripMenuItem exitItem = new System.Windows.Forms.ToolStripMenuItem("退出");
			exitItem.Click += new EventHandler(Exit_Click);
			System.Windows.Forms.ToolStripMenuItem[] children = new System.Windows.Forms.ToolStripMenuItem[] { sizemax,Refreshdata, exitItem };
			System.Windows.Forms.ContextMenuStrip cms = new System.Windows.Forms.ContextMenuStrip();
			cms.Items.AddRange(children);
			notifyIcon.ContextMenuStrip = cms;
		}
		private void NotifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.Show();
			this.WindowState = wsl;
		}

		/// <summary>
		/// 报错增加订阅取消
		/// </summary>
		private void UnInit()
		{
			// Must match the three subscriptions made in the constructor.
			SoftUpdate.SMSCHandler -= SoftUpdate_SMSCHandler;
			SoftUpdate.DeleteHandler -= SoftUpdate_DeleteHandler;
			OssHelp.DownHandler -= Frm_DownHandler;
		}

        // 退出应用程序
        private void Exit_Click(object sender, EventArgs e)
		{
			UnInit(); //报错增加订阅取消
			// Environment.Exit is used because Window_Closing cancels the user's close, so closing
			// the window can never end the program.
			Environment.Exit(Environment.ExitCode);
		}

		//RefreshData
		private void RefreshData_Click(object sender, EventArgs e)
		{
			// A tray refresh drops any search filter.
			FileDownLoad("");
		}

		// 最大化
		private void SizeMax_Click(object sender, EventArgs e)
		{
			// Shows the window and the QR window, then restores the state captured in the
			// constructor.
			this.Show();
			ShowQr(this.Left + this.Width - 15, this.Top);
			this.WindowState = wsl;
		}
		/// <summary>
		/// Closing only hides the window; a real exit goes through the tray menu's Exit item, and
		/// switching user or changing the password detach this handler to close it for real.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			e.Cancel = true;
			this.Hide();
		}

		private void Row_MouseLeave(object sender, MouseEventArgs e)
		{
			
		}

		private void Row_MouseEnter(object sender, MouseEventArgs e)
		{
			
		}

		private void linkTPFileNameEnter(object sender, RoutedEventArgs e)
		{
			// Shows a hover preview only for image extensions. The dot is removed first, so .png
			// is compared as png.
			FileInfos data = ((FrameworkElement)sender).DataContext as FileInfos;
			if (data !=null && data.FileExt.Replace(".", "").IsInIgnoreCase("jpg", "png", "gif", "bmp", "TIFF", "tif", "jpeg"))
			{
				// Thumbnails are cached in MiniImage under the program folder, named after the
				// file.
				var MiniURL = System.AppContext.BaseDirectory + "\\MiniImage";
				if (!Directory.Exists(MiniURL))
				{
					Directory.CreateDirectory(MiniURL);
				}
				var URL = Path.Combine(MiniURL, data.FileName);
				// A thumbnail is made once at the preview control's size. Later hovers over any
				// file with the same name reuse it.
				if (!File.Exists(URL))
				{
					ImageHelper.CreateThumbnailPicture(data.FilePath, URL, (int)imgWST.Width, (int)imgWST.Height);
				}		

				imgWST.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(URL));
				imgWST.Visibility = Visibility.Visible;
			}	
		}

		private void linkTPFileNameLeave(object sender, RoutedEventArgs e)
		{
			imgWST.Visibility = Visibility.Hidden;
		}

		private void SeachValue_KeyDown(object sender, KeyEventArgs e)
		{
			if(e.Key == Key.Enter)
			{
				// btnSelect_Click reads only the search box, so null arguments are enough.
				btnSelect_Click(null,null);
			}
		}

		private void SeachValue_GotFocus(object sender, RoutedEventArgs e)
		{
			// Focus always empties the box, whether it held the placeholder or a typed search.
			SeachValue.Text = "";
			SeachValue.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Black);
		}

		/// <summary>
		/// An empty box gets the placeholder back, which FileDownLoad treats as no filter.
		/// </summary>
		private void SeachValue_LostFocus(object sender, RoutedEventArgs e)
		{
			if(SeachValue.Text == "")
			{
				SeachValue.Text = "请输入文件名/上传人";
				SeachValue.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Gray);
			}
		}

		private void hyperlink0_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var Info = new ProcessStartInfo
				{
					FileName = "https://shop.example/homepage?alias=placeholder",
					UseShellExecute = true
				};
				Process.Start(Info);
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// Masks the middle five digits of an 11-character phone: 13812345678 becomes 138*****678.
		/// Other lengths come back unchanged, and null or empty gives an empty string.
		/// </summary>
		private string HidePhone(string phone)
		{
			if(string.IsNullOrEmpty(phone))
			{
				return "";
			}

			if(phone.Length == 11)
			{
				return phone.Substring(0, 3) + "*****" + phone.Substring(8, 3);
			}

			return phone;
		}
		public class SmsInfo
		{
			public string Phone { get; set; }
			public string Orgname { get; set; }
			public string Filename { get; set; }
		}
	}
}
