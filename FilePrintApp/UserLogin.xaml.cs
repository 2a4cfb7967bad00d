/*
 * Drives a login window that signs a user in either with a phone or user name and password or with
 * a WeChat QR code, then opens PCMainWindow. Password login posts the typed credentials from a
 * worker thread in LoginEx. QR login asks the server for an encrypted page address, fetches that
 * page for its image and status path, and polls the path in GetLoginInfo until a code arrives,
 * which is posted back for a SignResult. Both paths store mSignResult under mLoginLock and run
 * ShowMainFrm on the UI thread; ShowMainFrm sends incomplete users through RegisterFrm before
 * saving settings and switching windows. mGuid marks the current QR code and mLock keeps its poll
 * alive, so a new code or a return to the password view ends an older poll. Remembered credentials
 * pass through AESHelper into app config keys D1 and D2, with D3 for the remember box and Satrt
 * for auto-login.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

using System.Configuration;

using FilePrintApp.Aop;
using FilePrintApp.Model;
using FilePrintApp.Properties;
using Elnonex.AutoPrint.Veltevik.Core.VO;


namespace FilePrintApp
{
    /// <summary>
    /// Interaction logic for UserLogin.xaml
    /// </summary>
    public partial class UserLogin : Window
    {
        /// <summary>
        /// Foreground of lblZC, captured in InitBack; MLeave puts it back on every hovered label.
        /// </summary>
        SolidColorBrush LblSolidColorBrush;
        //是否检查登录信息
        private Boolean IsCheck { get; set; } = true;
        #region 字段
        /// <summary>
        /// Lock object shared by LoginEx, GetLoginInfo and the UpLoad waiter around mSignResult.
        /// </summary>
        private string mLoginLock = "";
        /// <summary>
        /// Stays null until a login succeeds; becoming non-null ends the UpLoad task.
        /// </summary>
        SignResult mSignResult = null;
        private bool mIsShowPwd = false;
        /// <summary>
        /// Bound to GetLoginInfo in UpLoad; InitImgCode runs it on a pool thread for each new QR
        /// code.
        /// </summary>
        private WorkDelegate mGetLoginInfo;
        /// <summary>
        /// Polling runs while this is above zero. It is set to LoginTime when a QR code is issued,
        /// and to 0 when polling is stopped, after the code callback, or when issuing fails;
        /// imgQrCode clicks request a new code only at 0. int.Parse throws during construction if
        /// LoginTime is absent or not an integer.
        /// </summary>
        private int mLock = int.Parse(ConfigurationManager.AppSettings["LoginTime"]);
        /// <summary>
        /// Keeps the configured LoginTime so InitImgCode can re-arm mLock for each new code.
        /// </summary>
        private int mmLock = int.Parse(ConfigurationManager.AppSettings["LoginTime"]);
        /// <summary>
        /// Static, so every UserLogin instance shares it; it holds the state sent with the current
        /// QR code, and GetLoginInfo compares against it to detect a newer code.
        /// </summary>
        private static string mGuid = "";
        /// <summary>
        /// Marker searched in the QR page to cut out the polling path into mPollUrl.
        /// </summary>
        private string wxStr = "/connect/l/qrconnect?uuid=";
        /// <summary>
        /// Base address for the status polls in GetLoginInfo; mPollUrl is the path requested under
        /// it.
        /// </summary>
        readonly string sHtmlGet = "https://lp.open.weixin.qq.com/";
        /// <summary>
        /// Replaced by GetImageUrl with the path cut from the QR page, then rewritten by
        /// GetLoginInfo with or without an "&amp;last=" suffix.
        /// </summary>
        string mPollUrl = "connect/qrconnect";

        string mLink = "http://www.help-portal.example/veltevik/help.html#dlsm";

        #endregion


        /// <summary>
        /// Only this constructor runs RunClass.Init through SubBaseForm, puts the version in the
        /// title and shows the user-name placeholder.
        /// </summary>
        public UserLogin()
        {
            SubBaseForm baseForm = new SubBaseForm();
            baseForm.NonParmAndNonReturnMethod(new SubBaseForm.DelegateNonParmAndNonReturn(RunClass.Init));

            InitializeComponent();

            this.Title = string.Format("光速传文>轻松印-登录     程序版本：{0}", SoftUpdate.CurrentVersion);

            // An absent or empty DownloadPath setting leaves ConfigHelper.DownloadPath as it was.
            if (ConfigHelper.GetAppConfig("DownloadPath") != null && ConfigHelper.GetAppConfig("DownloadPath") != "")
            {
                ConfigHelper.DownloadPath = ConfigHelper.GetAppConfig("DownloadPath");
            }
            Init();

            // The placeholder shows only where no remembered user name was put in the box.
            UserName_LostFocus(null, null);
        }

        
        /// <summary>
        /// check becomes IsCheck, so passing false suppresses the saved auto-login in InitBack;
        /// this overload skips RunClass.Init, the title and the placeholder.
        /// </summary>
        public UserLogin(bool check)
        {
            InitializeComponent();

            if (ConfigHelper.GetAppConfig("DownloadPath") != null && ConfigHelper.GetAppConfig("DownloadPath") != "")
            {
                ConfigHelper.DownloadPath = ConfigHelper.GetAppConfig("DownloadPath");
            }

            // Runs before InitBack restores the remember box, so InitBack sets this again from the
            // saved D3 value.
            chkZDDL.IsEnabled = chkJZMM.IsChecked.Value;

            IsCheck = check;

            Init();
        }

        #region Method

        /// <summary>
        /// UpLoad goes first because it binds mGetLoginInfo, which any later QR request invokes.
        /// </summary>
        private void Init()
        {
            UpLoad();

            InitBack();
        }

        /// <summary>
        /// Restores the remembered user name, password and remember box from config, decrypting D1
        /// and D2, and may then log in at once.
        /// </summary>
        private void InitBack()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            int satrt = 0;

            UserName.Text = AESHelper.Decrypt(ConfigHelper.GetAppConfig("D1")); 
            Password.Password = AESHelper.Decrypt(ConfigHelper.GetAppConfig("D2"));
            bool chk = false;
            // A missing or non-boolean D3 leaves chk false, so the remember box starts unchecked.
            bool.TryParse(ConfigHelper.GetAppConfig("D3"), out chk);
            // Setting IsChecked from code raises Checked, so a true D3 runs chkJZMM_Checked, which
            // writes D1 and D2 back from the boxes just filled.
            chkJZMM.IsChecked = chk;

            // Auto-login can only be ticked while the remember box is ticked.
            chkZDDL.IsEnabled = chkJZMM.IsChecked.Value;
            // Auto-login happens only when the Satrt setting parses to exactly 1 and IsCheck
            // holds; Login then starts before the QR view is hidden and the hover brush is
            // captured.
            if (int.TryParse(ConfigurationManager.AppSettings["Satrt"], out satrt) && satrt == 1 && IsCheck)
            {
                Login();
            }

            InitVisibility(false);

            LblSolidColorBrush = (SolidColorBrush)lblZC.Foreground;
        }

        /// <summary>
        /// true shows the QR image with its two labels and hides the title and the QR button; false
        /// does the reverse.
        /// </summary>
        private void InitVisibility(Boolean bQrView)
        {
            imgQrCode.Visibility = bQrView == true ? Visibility.Visible : Visibility.Hidden;
            lblZHDL.Visibility = bQrView == true ? Visibility.Visible : Visibility.Hidden;
            lblWXSS.Visibility = bQrView == true ? Visibility.Visible : Visibility.Hidden;

            lblTitle.Visibility = bQrView == true ? Visibility.Hidden : Visibility.Visible;
            BQrCode.Visibility = bQrView == true ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Starts a pool task that checks mSignResult under mLoginLock every millisecond and ends
        /// once a login has stored it.
        /// </summary>
        private void UpLoad()
        {
            mGetLoginInfo = new WorkDelegate(GetLoginInfo);
            Task.Run(() =>
            {
                while (true)
                {
                    lock (mLoginLock)
                    {
                        if (mSignResult != null)
                            break;
                        Thread.Sleep(1);
                    }
                }

                return;
            });
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Login();
        }

        /// <summary>
        /// Reads both boxes on the UI thread, then posts from a worker so the window is not blocked
        /// during the request; the three overlay elements stay up until LoginEx or ShowMainFrm
        /// hides them.
        /// </summary>
        private void Login()
        {
            _loading.Visibility = Visibility.Visible;
            dgLoding.Visibility = Visibility.Visible;
            rlonding.Visibility = Visibility.Visible;
            UserLoginDto login = new UserLoginDto { Phone = UserName.Text, Password = Password.Password };
            Task.Run(() =>
            {
                LoginEx(login);
            });
        }

        /// <summary>
        /// Runs on a worker thread and blocks on the post. Code 0 opens the main window; any other
        /// code, or a reply that does not parse, shows Message and hides the overlay.
        /// </summary>
        private void LoginEx(UserLoginDto login)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            var res = ClientHelp.TryPostAsync("api/T_SystemUserinfo/UserLogin", login);

            // res.Result blocks this worker until the post completes; the elapsed time is logged.
            var result = JsonHelper.ToObject<ApiResult<SignResult>>(res.Result);
            watch.Stop();
            LogTools.Logger.Info($"UserLogin 时间 {watch.ElapsedMilliseconds.ToString()}");
            if (result != null && result.Code == 0)
            {
                // mSignResult is written under mLoginLock, and ShowMainFrm runs on the UI thread
                // through Dispatcher.Invoke while the lock is still held.
                lock (mLoginLock)
                {
                    mSignResult = result.Data;
                    Dispatcher.Invoke(() =>
                    {
                        ShowMainFrm(mSignResult);
                    });
                }
            }
            else
            {
                // Shown from the worker thread before the overlay is hidden; a null result shows
                // an empty message.
                MessageBox.Show(result?.Message ?? "", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                Dispatcher.Invoke(() =>
                {
                    _loading.Visibility = Visibility.Hidden;
                    dgLoding.Visibility = Visibility.Hidden;
                    rlonding.Visibility = Visibility.Hidden;
                });
            }
        }

        /// <summary>
        /// A user counts as complete only when User is present with non-empty UnionID and
        /// OrgInfoId; otherwise RegisterFrm must return true before login goes on. Example: UnionID
        /// set but OrgInfoId empty opens RegisterFrm, and cancelling it returns to the password
        /// view.
        /// </summary>
        private void ShowMainFrm(SignResult sign)
        {
            bool bComplete = false;
            if (null == sign.User)
            {
                bComplete = false;
            }
            else if (string.IsNullOrEmpty(sign.User.UnionID) ||
                     string.IsNullOrEmpty(sign.User.OrgInfoId))
            {
                bComplete = false;
            }
            else
            {
                bComplete = true;
            }
            if (bComplete == false)
            {
                RegisterFrm frm = new RegisterFrm(sign.User);
                frm.ShowDialog();
                bComplete = frm.DialogResult.Value;
                if (bComplete == false)
                {
                    // Reuses the account-login handler to stop any QR polling and show the
                    // password view.
                    lblZHDL_MouseLeftButtonDown(null, null);
                    Dispatcher.Invoke(() =>
                    {
                        _loading.Visibility = Visibility.Hidden;
                        dgLoding.Visibility = Visibility.Hidden;
                        rlonding.Visibility = Visibility.Hidden;
                    });
                    return;
                }
            }
            if (bComplete)
            {
                // The token is stored before the remembered settings are saved and the main window
                // is built.
                ConfigHelper.Token = sign.Token;
                this.Dispatcher.Invoke(() =>
                {

                    // Each successful login rewrites D1 and D2 from the boxes while remember is
                    // ticked, and clears both otherwise.
                    if (chkJZMM.IsChecked.Value)
                    {
                        ConfigHelper.UpdateAppConfig("D1", AESHelper.Encrypt(UserName.Text));
                        ConfigHelper.UpdateAppConfig("D2", AESHelper.Encrypt(Password.Password));
                    }
                    else
                    {
                        ConfigHelper.UpdateAppConfig("D1", "");
                        ConfigHelper.UpdateAppConfig("D2", "");
                    }
                    // The next launch's InitBack reads this value to decide on auto-login.
                    ConfigHelper.UpdateAppConfig("Satrt", chkZDDL.IsChecked.Value ? "1" : "0");
                    // InitNotes blocks the UI thread on its post before the main window is built.
                    InitNotes();

                    Stopwatch watch = new Stopwatch();
                    watch.Reset();
                    watch.Start();
                    // The main window is constructed, and its construction time logged, before
                    // this window closes and it is shown.
                    PCMainWindow mainFrm = new PCMainWindow(sign.User);
                    watch.Stop();
                    LogTools.Logger.Info($"PCMainWindow Loading 时间 {watch.ElapsedMilliseconds.ToString()}");
                    _loading.Visibility = Visibility.Hidden;
                    dgLoding.Visibility = Visibility.Hidden;
                    rlonding.Visibility = Visibility.Hidden;
                    LogTools.Logger.Info($"{sign.User.OrgInfoName}：登录");
                    GetWindow(this).Close();
                    mainFrm.Show();
                });
            }
            else
                InitImgCode();
        }

        /// <summary>
        /// A non-zero Code or a reply that does not parse leaves DesktopNotes unchanged.
        /// </summary>
        private void InitNotes()
        {
            String sUrl = "api/Base/GetPCFootNotesQSY";

            // Posts an empty string as the body and blocks until the reply arrives.
            var res = ClientHelp.TryPostAsync(sUrl, "");
            ApiResult<string> result = JsonHelper.ToObject<ApiResult<string>>(res.Result);
            if (result != null && result.Code == 0)
            {
                ConfigHelper.DesktopNotes = result.Data;
            }
        }

        #endregion
        private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RegisterFrm frm = new RegisterFrm();
            var b = frm.ShowDialog();
            if (b.Value)
            {
                MessageBox.Show("账号注册成功!请记住自己的账号密码!", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void Label_MouseLeave(object sender, MouseEventArgs e)
        {
            MLeave(e);
        }

        private void Label_MouseEnter(object sender, MouseEventArgs e)
        {
            MEnter(e);
        }

        /// <summary>
        /// Switches to the QR view first, since InitImgCode does nothing while the image is hidden.
        /// </summary>
        private void BQrCode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            InitVisibility(true);
            InitImgCode();
        }

        private delegate void WorkDelegate();
        private delegate void ShowMain(SignResult sign);
        /// <summary>
        /// Worker thread. It polls mPollUrl until a status ends the loop or another thread sets mLock
        /// to 0.
        /// </summary>
        private void GetLoginInfo()
        {
            #region 1.获取参数
            bool bGotCode = false;
            string code = "";
            // sBaseUrl is the path GetImageUrl set before this poll began.
            string sBaseUrl = mPollUrl;
            string sStatus = "";
            // mGuid is renewed for each QR code, so a task left from an earlier code stops without
            // touching mPollUrl or asking for another code.
            string guid = mGuid;
            // mLock is never counted down here, so a poll that keeps getting 404, 403, 408 or
            // empty statuses ends only when another thread zeroes mLock or issues a new code.
            while (mLock > 0 && guid == mGuid)
            {
                // Each poll blocks this worker until the page text arrives.
                var htmlTask = ClientHelp.TryGetHTMLAsync(sHtmlGet, mPollUrl);
                htmlTask.Wait();
                string result = htmlTask.Result;
                // A code issued while the fetch was running ends this loop before its reply is
                // read.
                if (guid != mGuid)
                {
                    break;
                }
                Console.WriteLine(result);
                Trace.WriteLine(result);
                // Status is the text after "=" in the first ";" segment: "a=404;b" gives "404". A
                // first segment without "=" gives an empty status, so polling goes on.
                string[] status = result.Split(";")[0].Split("=");
                sStatus = status.Length > 1 ? status[1] : "";

                // Statuses are matched by containment and tested in this order, so the first match
                // wins; any status outside these branches leaves mPollUrl as it is and polls again
                // with no pause.
                if (0 <= sStatus.IndexOf("405"))
                {
                    int nPos = result.IndexOf("window.wx_code=");
                    int nLen = "window.wx_code=".Length;
                    // Takes everything after "window.wx_code=" and drops quotes and semicolons: a
                    // reply "x=405;window.wx_code='abc';" gives status "405" and code "abc".
                    code = result.Substring(nPos + nLen, result.Length - nPos - nLen).Replace("'", "").Replace(";", "");
                    bGotCode = true;
                    break;
                }
                else if (0 <= sStatus.IndexOf("402") || 0 <= sStatus.IndexOf("500"))
                {
                    bGotCode = false;
                    break;
                }
                else if (0 <= sStatus.IndexOf("404"))
                {
                    // sBaseUrl holds the path from when polling began, so "&last=" replaces the previous
                    // value instead of accumulating.
                    mPollUrl = sBaseUrl + "&last=" + sStatus;
                    Thread.Sleep(100);
                }
                else if (0 <= sStatus.IndexOf("403"))
                {
                    // 403 keeps the path with "&last=403" but waits 2 seconds: with a base of
                    // "/p?uuid=u1" the next poll asks for "/p?uuid=u1&last=403".
                    mPollUrl = sBaseUrl + "&last=" + sStatus;
                    Thread.Sleep(2000);
                }
                else if (0 <= sStatus.IndexOf("408"))
                {
                    // 408 drops the "&last=" suffix and waits 2 seconds before the next poll.
                    mPollUrl = sBaseUrl;
                    Thread.Sleep(2000);
                }
                else if (sStatus == "")
                {
                    // An empty status also drops the suffix and retries after 100 ms.
                    mPollUrl = sBaseUrl;
                    Thread.Sleep(100);
                }
            }
            #endregion
            // bGotCode is true only after a 405 status.
            if (bGotCode)
            {
                Dispatcher.Invoke(() =>
                {
                    _loading.Visibility = Visibility.Visible;
                    dgLoding.Visibility = Visibility.Visible;
                    rlonding.Visibility = Visibility.Visible;
                });

                #region 2.上传参数 HttpContent
                // The code goes back with the current mGuid as state, and the reply is parsed as a
                // SignResult.
                string sUrl = "api/Base/WeChatCodeLoginCallBack";
                Dictionary<string, string> requestBody = new Dictionary<string, string>();
                requestBody.Add("code", code);
                requestBody.Add("state", mGuid);
                var resCode = ClientHelp.TryGetHTMLAsync(sUrl, requestBody);

                Trace.WriteLine(resCode.Result);
                #endregion

                #region 3.返回结果
                var res = JsonHelper.ToObject<ApiResult<SignResult>>(resCode.Result);
                // mLock is zeroed whatever the outcome, so a later click on the QR image can
                // request a new code.
                mLock = 0;
                // Login proceeds only with code 0 and a non-null User; res.Data?.User keeps a null
                // Data from throwing.
                if (res != null && res.Code == 0 && res.Data?.User != null)
                {
                    lock (mLoginLock)
                    {
                        mSignResult = res.Data;
                        Dispatcher.Invoke(() =>
                        {
                            ShowMainFrm(res.Data);
                        });
                    }
                }
                else
                {
                    // A refused code or a reply without a user takes the overlay away again.
                    Dispatcher.Invoke(() =>
                    {
                        _loading.Visibility = Visibility.Hidden;
                        dgLoding.Visibility = Visibility.Hidden;
                        rlonding.Visibility = Visibility.Hidden;
                    });
                }
                #endregion
            }
            else if (guid == mGuid)
            {
                Dispatcher.Invoke(() =>
                {
                    _loading.Visibility = Visibility.Hidden;
                    dgLoding.Visibility = Visibility.Hidden;
                    rlonding.Visibility = Visibility.Hidden;
                });
                Dispatcher.Invoke(() =>
                {
                    // InitImgCode fetches a code only while the QR image is visible, so after
                    // lblZHDL has hidden it this call makes no request.
                    InitImgCode();
                });
            }
        }

        /// <summary>
        /// Runs on the UI thread and blocks on the post and the page fetch. Renewing mGuid before
        /// re-arming mLock makes any older GetLoginInfo task stop at its next guid check.
        /// </summary>
        private void InitImgCode()
        {
            if (imgQrCode.Visibility == Visibility.Visible)
            {
                #region 1.获取参数
                string sUrl = "api/Base/GetWeChatCodeLoginConnectString";
                // The "N" format gives 32 hex digits with no hyphens.
                mGuid = Guid.NewGuid().ToString("N");
                Dictionary<string, string> requestBody = new Dictionary<string, string>();
                requestBody.Add("sState", mGuid);

                var task = ClientHelp.TryPostAsync(sUrl, requestBody);
                #endregion

                ApiResult<string> res = JsonHelper.ToObject<ApiResult<string>>(task.Result);
                if (res != null && res.Code == 0)
                {
                    mLock = mmLock;
                    // The decrypted data is the address GetImageUrl fetches; that call also sets
                    // mPollUrl before polling starts.
                    string url = AESHelper.Decrypt(res.Data);
                    string imgSrc = GetImageUrl(url);
                    imgQrCode.Source = new BitmapImage(new Uri(imgSrc));
                    imgQrCode.Stretch = Stretch.Fill;

                    Task.Run(() =>
                    {
                        mGetLoginInfo();
                    });
                }
                else
                {
                    // A refused request leaves mLock at 0, so clicking the image tries again.
                    UnInitImgCode();
                }
            }
        }

        /// <summary>
        /// Zeroing mLock ends GetLoginInfo's loop at its next check and lets a click on imgQrCode
        /// request a new code.
        /// </summary>
        private void UnInitImgCode()
        {
            mLock = 0;
        }
        
        /// <summary>
        /// Fetches without cookies or proxy, and a non-success status throws. It also sets mPollUrl to
        /// the text from wxStr up to the next double quote: a page holding
        /// "/connect/l/qrconnect?uuid=abc" yields that path. A page without an img tag or the
        /// marker throws.
        /// </summary>
        public string GetImageUrl(String httpUrl)
        {
            String htmlCode;

            HttpClientHandler httpClientHandler = new HttpClientHandler();
            httpClientHandler.UseCookies = false;
            httpClientHandler.Proxy = null;
            httpClientHandler.UseProxy = false;


            using (var client = new System.Net.Http.HttpClient(httpClientHandler))
            {
                var res = client.GetAsync(httpUrl).Result;
                res.EnsureSuccessStatusCode();
                htmlCode = res.Content.ReadAsStringAsync().Result;
            }

            String[] urllist = GetHtmlImageUrlList(htmlCode);
            var start = htmlCode.IndexOf(wxStr);
            mPollUrl = htmlCode.Substring(start, htmlCode.IndexOf('\"', start) - start);
            return $"https://open.weixin.qq.com{urllist[0]}";
        }

        /// <summary>
        /// Returns the src of each img tag in document order, quoted or not, cut at whitespace,
        /// quotes or angle brackets; no tags give an empty array. Example: &lt;img class="a"
        /// src='/q/abc' /&gt; yields "/q/abc".
        /// </summary>
        public String[] GetHtmlImageUrlList(String sHtmlText)
        {
            // 定义正则表达式用来匹配 img 标签
            Regex regImg = new Regex(@"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>", RegexOptions.IgnoreCase);

            // 搜索匹配的字符串
            MatchCollection matches = regImg.Matches(sHtmlText);
            int i = 0;
            String[] sUrlList = new String[matches.Count];

            // 取得匹配项列表
            foreach (Match match in matches)
                sUrlList[i++] = match.Groups["imgUrl"].Value;
            return sUrlList;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// Every hovered link label turns SlateGray until MLeave restores the brush captured from
        /// lblZC.
        /// </summary>
        private void MEnter(MouseEventArgs e)
        {
            ((Label)e.Source).Foreground = Brushes.SlateGray;
        }
        private void MLeave(MouseEventArgs e)
        {
            ((Label)e.Source).Foreground = LblSolidColorBrush;
        }

        /// <summary>
        /// Stops QR polling and returns to the password view; ShowMainFrm also calls this with null
        /// arguments.
        /// </summary>
        private void lblZHDL_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UnInitImgCode();
            InitVisibility(false);
        }

        private void lblWJMM_MouseEnter(object sender, MouseEventArgs e)
        {
            MEnter(e);
        }

        private void lblWJMM_MouseLeave(object sender, MouseEventArgs e)
        {
            MLeave(e);
        }

        private void lblWJMM_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ResetPwd wind = new ResetPwd();
            wind.ShowDialog();
        }

        private void imgLook_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mIsShowPwd = !mIsShowPwd;
        }

        /// <summary>
        /// A click requests a fresh code only when no poll is active (mLock is 0); while a code is
        /// live, clicks are ignored.
        /// </summary>
        private void imgQrCode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (mLock == 0)
            {
                InitImgCode();
            }
        }

        /// <summary>
        /// Enter in the password box logs in the same way as the button.
        /// </summary>
        private void Password_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Login();
            }
        }

        /// <summary>
        /// Saves only when both boxes hold text; otherwise it unchecks the box, which raises
        /// Unchecked, clears D1 and D2 and writes D3 as "False".
        /// </summary>
        private void chkJZMM_Checked(object sender, RoutedEventArgs e)
        {
            string pwd = this.Password.Password;
            string uname = this.UserName.Text;

            if (this.Password.Password != "" && this.UserName.Text != "")
            {
                ConfigHelper.UpdateAppConfig("D1", AESHelper.Encrypt(uname));
                ConfigHelper.UpdateAppConfig("D2", AESHelper.Encrypt(pwd));
                // IsChecked.ToString() writes "True" here, which InitBack's bool.TryParse reads
                // back on the next launch.
                ConfigHelper.UpdateAppConfig("D3", this.chkJZMM.IsChecked.ToString());

                chkZDDL.IsEnabled = chkJZMM.IsChecked.Value;
            }
            else
            {
                MessageBox.Show("请输入账号和密码");
                chkJZMM.IsChecked = false;
            }
        }

        /// <summary>
        /// Unchecking a ticked auto-login box here raises chkZDDL_Unchecked, which writes Satrt as
        /// "0".
        /// </summary>
        private void chkJZMM_Unchecked(object sender, RoutedEventArgs e)
        {
            ConfigHelper.UpdateAppConfig("D1", "");
            ConfigHelper.UpdateAppConfig("D2", "");
            ConfigHelper.UpdateAppConfig("D3", this.chkJZMM.IsChecked.ToString());

            chkZDDL.IsEnabled = chkJZMM.IsChecked.Value;
            chkZDDL.IsChecked = chkJZMM.IsChecked;
        }

        private void chkZDDL_Unchecked(object sender, RoutedEventArgs e)
        {
            ConfigHelper.UpdateAppConfig("Satrt", "0");
        }

        /// <summary>
        /// Same rule as chkJZMM_Checked: with either box empty it unchecks itself, and
        /// chkZDDL_Unchecked then writes Satrt as "0".
        /// </summary>
        private void chkZDDL_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Password.Password != "" && this.UserName.Text != "")
            {
                ConfigHelper.UpdateAppConfig("Satrt", "1");
            }
            else
            {
                MessageBox.Show("请输入账号和密码");
                chkZDDL.IsChecked = false;
            }
        }

        private void lblLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens ConfigHelper.HelperLink by passing it to explorer.exe.
            System.Diagnostics.Process.Start("explorer.exe", ConfigHelper.HelperLink);
        }

        private void lblLink_MouseEnter(object sender, MouseEventArgs e)
        {
            MEnter(e);
        }

        private void lblLink_MouseLeave(object sender, MouseEventArgs e)
        {
            MLeave(e);
        }

        /// <summary>
        /// The placeholder is real Text drawn in gray; UserName_GotFocus removes it only when the
        /// text matches it exactly.
        /// </summary>
        private void UserName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.UserName.Text == "")
            {
                this.UserName.Text = "手机号/用户名";
                this.UserName.Foreground = new SolidColorBrush(Colors.Gray);
            }
        }

        /// <summary>
        /// Focus clears the placeholder and keeps a typed name; LostFocus restores the gray
        /// placeholder only when the box is empty.
        /// </summary>
        private void UserName_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.UserName.Text == "手机号/用户名")
                this.UserName.Text = "";
            this.UserName.Foreground = new SolidColorBrush(Colors.Black);
        }
    }
}
