/*
 * Runs one form in two modes chosen by mUser. With no user it registers a new account; with a
 * CurrentUser it edits that user's details and can bind a registered phone number to them. The
 * phone check and the SMS-code handler both look the number up on the server before enabling
 * btnEnter; the code handler also sends the code and runs a 120-second countdown. btnEnter then
 * calls NewUser or UpUser. Each validates the form, posts it synchronously, runs Cmd.UpLoad for
 * the returned organisation and, on success, closes with DialogResult true. UpUser also writes the
 * server's user fields back into mUser.
 */
using FilePrintApp.Aop;
using Elnonex.AutoPrint.Veltevik.Core;
using Elnonex.AutoPrint.Veltevik.Core.DTO;
using Elnonex.AutoPrint.Veltevik.Core.VO;
using FilePrintApp.Model;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FilePrintApp
{
    /// <summary>
    /// RegisterFrm.xaml 的交互逻辑
    /// </summary>
    public partial class RegisterFrm : Window
    {
        /// <summary>
        /// Null means registration mode; otherwise it is the caller's object, which the bind
        /// prompts and UpUser change in place, so the caller sees the changes.
        /// </summary>
        private CurrentUser mUser;
        public RegisterFrm()
        {
            InitializeComponent();
            Title = "注册新用户";
        }

        /// <summary>
        /// this() runs first, so this Title replaces the registration title before the form is
        /// filled.
        /// </summary>
        public RegisterFrm(CurrentUser _user):this()
        {
            mUser = _user;
            Title = "个人信息";
            InitUser();
        }

        /// <summary>
        /// Centres the window on screen and keeps it out of the taskbar; Window_Initialized calls
        /// it.
        /// </summary>
        public void InitBack()
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.ShowInTaskbar = false;
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            InitBack();
        }

        private void lblClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }


        private async void TbkCheckWord_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //判断手机号是否注册未绑定
            var api = "api/T_SystemUserinfo/GetUserInfoByPhone";
            // Blocks the UI thread until the lookup returns; the code below treats a non-null Data
            // as an existing account for the number.
            var res= JsonHelper.ToObject<ApiResult<CurrentUser>>(
                ClientHelp.TryPostAsync(api, new Dictionary<string, string> { { "sPhone", Phone.Text } }).Result);
            // An unparsable reply tells nothing about the number, so no code is sent.
            if (res == null)
            {
                MessageBox.Show("手机号查询失败!", "异常", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Edit mode: an unregistered number falls through to sending the code, and a
            // registered one is checked for an existing binding through OpenId.
            if ( mUser != null)
            {
                if (res.Data != null)
                {
                    if (string.IsNullOrEmpty(res.Data.OpenId))
                    {
                        // Copies the account's name, phone, organisation name and contact into
                        // mUser and the form, so a later UpUser submits that account's data.
                        if (MessageBox.Show("此手机号已注册，是否绑定微信?", "操作提示", MessageBoxButton.OK, MessageBoxImage.Question) == MessageBoxResult.OK)
                        {
                            mUser.UserName = res.Data.UserName;
                            mUser.Phone = res.Data.Phone;
                            mUser.OrgInfoName = res.Data.OrgInfoName;
                            mUser.TName = res.Data.TName;
                            UserName.Text = mUser.UserName;
                            Phone.Text = mUser.Phone;
                            OrgName.Text = mUser.OrgInfoName;
                            TName.Text = mUser.TName;
                        }
                    }
                    else
                    {
                        // A number that already has an OpenId stops here: no code is sent and
                        // btnEnter keeps its current state.
                        MessageBox.Show("此手机号已绑定微信,请换个手机号码!");
                        return;
                    }
                }
            }
            else
            {
                if (res.Data != null)
                {
                    // Registration mode: a registered number disables submit and sends no code.
                    MessageBox.Show("此手机号已注册，请更换新号码!", "操作提示", MessageBoxButton.OK, MessageBoxImage.Question);
                    this.btnEnter.IsEnabled = false;
                    return;
                }
            }
            // Reached for a free number, or in edit mode for an unbound one; the SMS request is
            // not awaited, so the countdown runs even if sending fails.
            this.btnEnter.IsEnabled = true;
            ClientHelp.TryGetAsync("api/SendSms/SendVerifySms", new Dictionary<string, string> { { "phone", Phone.Text } });

            //发动短信表示
            int waitTime = 120; //等待时间，以秒为单位 
            var getCheckWord = sender as TextBlock;
            string defaultText = getCheckWord.Text;
            // While disabled, the TextBlock gets no mouse input, so no second code can be
            // requested until the label resets after the 119-to-0 one-second steps.
            getCheckWord.IsEnabled = false;
            for (int i = waitTime - 1; i >= 0; i--)
            {
                getCheckWord.Text = "重新获取(" + i.ToString() + "s)";
                await Task.Delay(TimeSpan.FromSeconds(1));//这里可以实现异步
            }
            getCheckWord.IsEnabled = true;
            getCheckWord.Text = defaultText;
        }

        /// <summary>
        /// Dispatches on mode; either path may return early when validation fails, leaving the
        /// window open.
        /// </summary>
        private void btnEnter_Click(object sender, RoutedEventArgs e)
        {
            if (mUser == null)
                NewUser();
            else
                UpUser();
        }

        /// <summary>
        /// Fills the form from mUser; only the CurrentUser constructor calls it, after mUser is
        /// set.
        /// </summary>
        private void InitUser()
        {
            if (mUser != null)
                UserName.Text = mUser.UserName;
            Phone.Text = mUser.Phone;
            OrgName.Text = mUser.OrgInfoName;
            TName.Text = mUser.TName;
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            // Requires a leading 1, then one of 3,5,7,8,9, then 9 digits and nothing more.
            var regex = "^1[35789]\\d{9}$";
            // The format is checked only here; the code handler posts Phone.Text as typed.
            if (!Regex.IsMatch(Phone.Text, regex))
            {
                MessageBox.Show("手机号格式错误！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            //判断手机号是否注册未绑定
            var api = "api/T_SystemUserinfo/GetUserInfoByPhone";
            var res = ClientHelp.TryPostAsync(api, new Dictionary<string, string> { { "sPhone", Phone.Text } });
            // The reply is parsed twice: first as ApiResultBase to test Code, then as
            // ApiResult<CurrentUser> to read Data.
            var result = JsonHelper.ToObject<ApiResultBase>(res.Result);
            if (result != null && result.Code == 0)
            {
                var user = JsonHelper.ToObject<ApiResult<CurrentUser>>(res.Result);
                if (mUser == null)
                {
                    this.btnEnter.IsEnabled= user.Data == null;
                    MessageBox.Show(user.Data != null ? "此手机号已注册，请更换新号码!" : "此手机号未注册!", "操作提示", MessageBoxButton.OK, MessageBoxImage.Question);
                    // A new user has no account to bind into: submit is allowed only for an
                    // unregistered number, and no binding prompt follows.
                    return;
                }
                // Edit mode asks to bind a registered number; Cancel leaves the form and the
                // password boxes as they are.
                if (MessageBox.Show(user.Data != null ? "此手机号已注册，是否绑定微信!" : "此手机号未注册!", "操作提示", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    if (user.Data != null)
                    {
                        mUser.UserName = user.Data.UserName;
                        mUser.Phone = user.Data.Phone;
                        mUser.OrgInfoName = user.Data.OrgInfoName;
                        mUser.TName = user.Data.TName;
                        UserName.Text = mUser.UserName;
                        Phone.Text = mUser.Phone;
                        OrgName.Text = mUser.OrgInfoName;
                        TName.Text = mUser.TName;
                        this.btnEnter.IsEnabled = true;
                    }
                }
                else return;
                // The password boxes stay usable only for an unregistered number; binding an
                // existing account disables them, and UpUser still sends whatever they hold.
                Password.IsEnabled = Passwords.IsEnabled = user.Data == null;
                return;
            }
            // Shown when the reply is missing or unparsable or has a non-zero Code; the server's
            // message is used when there is one.
            MessageBox.Show(result?.Message ?? "手机号查询失败!", "异常", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void NewUser()
        {
            var apiregister = "api/T_SystemUserinfo/UserRegister";
            var parm = new FilePrintApp.Model.UserRegistDto
            {
                Phone = Phone.Text,
                VerifyCode = VerifyCode.Text,
                UserName = UserName.Text,
                Password = Password.Password,
                Passwords = Passwords.Password,
                OrgName = OrgName.Text,
                TName = TName.Text,
            };

            // Checks run in order and stop at the first failure: a required password and
            // organisation name, a matching confirmation, then RegexHelper.IsNatural_Number and a
            // length of 6 to 12 for both boxes; a 5-character password, for example, fails the
            // length test.
            if (string.IsNullOrEmpty(parm.Password) || string.IsNullOrEmpty(OrgName.Text))
            {
                MessageBox.Show("密码或者店名不能为空！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (Password.Password != Passwords.Password)
            {
                MessageBox.Show("密码与确认密码不一致!", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (!RegexHelper.IsNatural_Number(Password.Password) || Password.Password.Length < 6 || Password.Password.Length > 12
                || !RegexHelper.IsNatural_Number(Passwords.Password) || Passwords.Password.Length < 6 || Passwords.Password.Length > 12)
            {
                MessageBox.Show("密码为数字和字母，长度为6-12之间!", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Blocks until the server answers; a null or unparsable reply takes the failure branch
            // with an empty message.
            var apiregisterResult = JsonHelper.ToObject<ApiResult<RegResult>>(ClientHelp.TryPostAsync(apiregister, parm).Result);
            if (apiregisterResult != null && apiregisterResult.Code == 0)
            {
                if (apiregisterResult.Data.Ret)
                {
                    // Cmd.UpLoad runs with the new organisation id and an empty string; a
                    // non-empty return is shown but does not stop the success path.
                    var res = Cmd.UpLoad(apiregisterResult.Data.OrgID, string.Empty);
                    if (!string.IsNullOrEmpty(res))
                        MessageBox.Show(res);
                    MessageBox.Show("注册成功!", "操作提示", MessageBoxButton.OK);
                    // DialogResult true tells a caller that used ShowDialog that an account was
                    // created.
                    DialogResult = true;
                    LogTools.Logger.Info($"用户[{UserName.Text}]：注册成功");
                    Close();
                }
                else
                {
                    MessageBox.Show("注册失败：" + apiregisterResult.Message, "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else
            {
                MessageBox.Show("注册失败：" + apiregisterResult?.Message, "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void UpUser()
        {
            var apiregister = "api/T_SystemUserinfo/UpdateMoreUserInfo";
            // Unlike NewUser, this path lets the password stay empty; only the phone, organisation
            // name, code and contact are required.
            if (string.IsNullOrEmpty(Phone.Text) || string.IsNullOrEmpty(OrgName.Text) || string.IsNullOrEmpty(VerifyCode.Text) || string.IsNullOrEmpty(TName.Text))
            {
                MessageBox.Show("验证码、电话、店名及联系人均不能为空！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Two empty password boxes count as matching.
            if (Password.Password != Passwords.Password)
            {
                MessageBox.Show("密码与确认密码不同！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // UserID comes from mUser, so the update targets the account this window was opened
            // with.
            var parm = new MoreUserInfoDTO()
            {
                UserID = mUser.UserID,
                Phone = Phone.Text,
                OrgName = OrgName.Text,
                VerifyCode = VerifyCode.Text,
                TName = TName.Text,
                UserName = UserName.Text,
                Password = Password.Password,
            };

            var res = ClientHelp.TryPostAsync(apiregister, parm);
            // Code is tested on the ApiResultBase parse; the same reply is then parsed again as
            // ApiResult<SignResult>, whose Data.User holds the updated account.
            var result = JsonHelper.ToObject<ApiResultBase>(res.Result);
            if (result != null && result.Code == 0)
            {
                var apiregisterResult = JsonHelper.ToObject<ApiResult<SignResult>>(res.Result);
                
                // A null Data still counts as failure, even with Code 0.
                if (apiregisterResult.Data!=null)
                {
                    var s = Cmd.UpLoad(apiregisterResult.Data.User.OrgInfoId, string.Empty);
                    if (!string.IsNullOrEmpty(s))
                        MessageBox.Show(s);
                    MessageBox.Show("注册成功!", "操作提示", MessageBoxButton.OK);
                    DialogResult = true;
                    // The returned user fields overwrite mUser, including OrgInfoId, so the
                    // caller's object matches the server.
                    mUser.UserID = apiregisterResult .Data.User.UserID;
                    mUser.Phone = apiregisterResult.Data.User.Phone;
                    mUser.OrgInfoName = apiregisterResult.Data.User.OrgInfoName;
                    mUser.TName = apiregisterResult.Data.User.TName;
                    mUser.OrgInfoId = apiregisterResult.Data.User.OrgInfoId;
                    Close();
                }
                else
                {
                    MessageBox.Show("注册失败：" + apiregisterResult.Message, "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else
            {
                MessageBox.Show("注册失败：" + result?.Message, "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
