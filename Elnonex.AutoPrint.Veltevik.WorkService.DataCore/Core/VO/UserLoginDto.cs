/*
 * Login request body with a phone number and a password.
 */
namespace Elnonex.AutoPrint.Veltevik.Core.VO
{
    /// <summary>
    /// 账号登录的请求参数
    /// </summary>
    public class UserLoginDto
    {
        public string Phone { get; set; }

        public string Password { get; set; }
    }
}
