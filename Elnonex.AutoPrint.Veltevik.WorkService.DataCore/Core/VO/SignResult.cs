/*
 * Login outcome that pairs the signed-in CurrentUser with a token string.
 */
namespace Elnonex.AutoPrint.Veltevik.Core.VO
{
    /// <summary>
    /// 登录结果：用户信息与令牌
    /// </summary>
    public class SignResult
    {
        public CurrentUser User { get; set; }

        public string Token { get; set; }
    }
}
