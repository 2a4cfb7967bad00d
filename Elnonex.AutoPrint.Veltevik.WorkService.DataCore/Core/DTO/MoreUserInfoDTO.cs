/*
 * Request body for UpdateMoreUserInfo; ResetPwd takes Phone, VerifyCode and Password from the form
 * and the other fields from the looked-up user.
 */
namespace Elnonex.AutoPrint.Veltevik.Core.DTO
{
    /// <summary>
    /// 完善用户信息的请求参数（凭短信验证码）
    /// </summary>
    public class MoreUserInfoDTO
    {
        public string UserID { get; set; }

        public string Phone { get; set; }

        public string VerifyCode { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string OrgName { get; set; }

        public string TName { get; set; }
    }
}
