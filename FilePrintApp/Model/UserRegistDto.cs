/*
 * Registration request body; Passwords holds a second password entry next to Password.
 */
namespace FilePrintApp.Model
{
    /// <summary>
    /// 注册新用户的请求参数
    /// </summary>
    public class UserRegistDto
    {
        public string Phone { get; set; }

        public string VerifyCode { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string Passwords { get; set; }

        public string OrgName { get; set; }

        public string TName { get; set; }
    }
}
