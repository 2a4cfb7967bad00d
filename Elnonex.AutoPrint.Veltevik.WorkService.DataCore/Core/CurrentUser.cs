/*
 * Holds the logged-in user's identity and organization fields; SignResult returns one after login,
 * and ResetPwd fills one from a phone lookup and reuses its UserID, UserName, TName and
 * OrgInfoName.
 */
namespace Elnonex.AutoPrint.Veltevik.Core
{
    /// <summary>
    /// 当前登录用户及其机构信息
    /// </summary>
    public class CurrentUser
    {
        public string UserID { get; set; }

        public string UserName { get; set; }

        public string TName { get; set; }

        public string Phone { get; set; }

        public string OrgInfoId { get; set; }

        public string OrgInfoName { get; set; }

        public string Address { get; set; }

        public int CompanyType { get; set; }

        public string OpenId { get; set; }

        public string UnionID { get; set; }
    }
}
