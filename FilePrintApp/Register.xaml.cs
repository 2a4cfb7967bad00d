/*
 * Registration window. The submit handler gathers the form into a UserRegistDto, requires only a
 * non-empty password and posts the form; after a successful reply it offers to open the login
 * window. The other handler requests an SMS code for the typed phone number and turns its
 * TextBlock into a 120-second countdown.
 */
using FilePrintApp.Aop;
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
    /// Register.xaml 的交互逻辑
    /// </summary>
    public partial class Register : Window
    {
        public Register()
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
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
            #region 校验信息
            if (string.IsNullOrEmpty(parm.Password))
            {
                MessageBox.Show("密码不能为空！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            #endregion

            // Blocks the UI thread until the server answers; a null or unparsable reply makes
            // apiregisterResult null and counts as a failed registration.
            var apiregisterResult = JsonHelper.ToObject<ApiResult<RegResult>>(ClientHelp.TryPostAsync(apiregister, parm).Result);
            if (apiregisterResult?.Code == 0)
            {
                // Code 0 means the request was handled; Data.Ret then tells whether the account
                // was created.
                if (apiregisterResult.Data.Ret)
                {
                    var showMessage = MessageBox.Show("注册成功!", "操作提示", MessageBoxButton.YesNo);
                    if (showMessage == MessageBoxResult.Yes)
                    {
                        // Setting DialogResult closes the window when it was opened with
                        // ShowDialog; the login window opens only on Yes.
                        this.DialogResult = false;
                        new UserLogin().Show();
                    }
                }
                else
                {
                    MessageBox.Show("注册失败：" + apiregisterResult.Message, "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }
            else
            {
                MessageBox.Show("注册失败：" + apiregisterResult?.Message, "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
        }

        private async void getCheckWord_Click(object sender, MouseButtonEventArgs e)
        {
            // Not awaited: the countdown starts whether or not the SMS request succeeds.
            ClientHelp.TryGetAsync("api/SendSms/SendVerifySms", new Dictionary<string, string> { { "phone", Phone.Text } });

            //发动短信表示
            int waitTime = 120; //等待时间，以秒为单位 
            TextBlock getCheckWord = sender as TextBlock;
            string defaultText = getCheckWord.Text;
            // A disabled element gets no mouse input, which blocks a second request while the
            // countdown runs.
            getCheckWord.IsEnabled = false;
            // Counts from 119 down to 0 with one-second delays, about 120 seconds in all; each
            // await hands the UI thread back between updates.
            for (int i = waitTime - 1; i >= 0; i--)
            {
                getCheckWord.Text = "重新获取(" + i.ToString() + "s)";
                await Task.Delay(TimeSpan.FromSeconds(1));//这里可以实现异步
            }
            getCheckWord.IsEnabled = true;
            getCheckWord.Text = defaultText;
        }
    }
}
