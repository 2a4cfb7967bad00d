/*
 * Resets a password in two steps. Clicking the code text looks up the user by phone and, if one is
 * found, asks the server to send an SMS code and counts down 120 seconds. Confirming checks the
 * code field and the password rules, then posts the looked-up user's details with the new password
 * to UpdateMoreUserInfo. On success, DialogResult is set to true.
 */
using FilePrintApp.Aop;
using FilePrintApp.Model;
using Elnonex.AutoPrint.Veltevik.Core;
using Elnonex.AutoPrint.Veltevik.Core.DTO;
using Elnonex.AutoPrint.Veltevik.Core.VO;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FilePrintApp
{
    /// <summary>
    /// ResetPwd.xaml 的交互逻辑：凭短信验证码修改密码，成功时 DialogResult 为 true
    /// </summary>
    public partial class ResetPwd : Window
    {
        /// <summary>
        /// 按手机号查到的用户，获取验证码时取得
        /// </summary>
        private CurrentUser mUser;

        public ResetPwd()
        {
            InitializeComponent();
        }

        private async void TbkCheckWord_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var api = "api/T_SystemUserinfo/GetUserInfoByPhone";
            // The dictionary is sent as the JSON object {"sPhone": ...}, and .Result blocks the UI
            // thread until the reply arrives.
            var res = JsonHelper.ToObject<ApiResult<CurrentUser>>(
                ClientHelp.TryPostAsync(api, new Dictionary<string, string> { { "sPhone", Phone.Text } }).Result);
            // A reply without Data counts as an unregistered number, and no SMS is requested.
            if (res.Data == null)
            {
                MessageBox.Show("此手机号未注册!", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            mUser = res.Data;
            // The SMS request is not awaited, so the countdown starts at once and its reply or any
            // failure goes unseen here.
            ClientHelp.TryGetAsync("api/SendSms/SendVerifySms", new Dictionary<string, string> { { "phone", Phone.Text } });

            int waitTime = 120; //等待时间，以秒为单位
            var getCheckWord = sender as TextBlock;
            string defaultText = getCheckWord.Text;
            getCheckWord.IsEnabled = false;
            // Counts from 119 down to 0, one second each, about 120 seconds in all; the await
            // frees the UI thread between ticks, and the disabled TextBlock takes no further
            // clicks.
            for (int i = waitTime - 1; i >= 0; i--)
            {
                getCheckWord.Text = "重新获取(" + i.ToString() + "s)";
                await Task.Delay(TimeSpan.FromSeconds(1));
            }
            getCheckWord.IsEnabled = true;
            getCheckWord.Text = defaultText;
        }

        private void btnEnter_Click(object sender, RoutedEventArgs e)
        {
            // mUser stays null until a lookup has succeeded, so this also requires that a code was
            // requested.
            if (mUser == null || string.IsNullOrEmpty(VerifyCode.Text))
            {
                MessageBox.Show("请先获取并填写验证码！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (Password.Password != Passwords.Password)
            {
                MessageBox.Show("密码与确认密码不一致!", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // "abc123" passes, "abc12" is too short, and "abc_123" fails the letters-and-digits
            // check.
            if (!RegexHelper.IsNatural_Number(Password.Password) || Password.Password.Length < 6 || Password.Password.Length > 12)
            {
                MessageBox.Show("密码为数字和字母，长度为6-12之间!", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // 与 RegisterFrm.UpUser 同一接口：其余信息保持查到的值，只换密码
            var parm = new MoreUserInfoDTO()
            {
                UserID = mUser.UserID,
                Phone = Phone.Text,
                OrgName = mUser.OrgInfoName,
                VerifyCode = VerifyCode.Text,
                TName = mUser.TName,
                UserName = mUser.UserName,
                Password = Password.Password,
            };
            var result = JsonHelper.ToObject<ApiResultBase>(ClientHelp.TryPostAsync("api/T_SystemUserinfo/UpdateMoreUserInfo", parm).Result);
            // Code 0 is success; any other code shows the server's Message and keeps the window
            // open.
            if (result.Code == 0)
            {
                MessageBox.Show("密码修改成功!", "操作提示", MessageBoxButton.OK);
                LogTools.Logger.Info($"用户[{mUser.UserName}]：密码修改成功");
                // Setting DialogResult closes a window opened with ShowDialog and makes that call
                // return true.
                DialogResult = true;
            }
            else
            {
                MessageBox.Show("密码修改失败：" + result.Message, "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
