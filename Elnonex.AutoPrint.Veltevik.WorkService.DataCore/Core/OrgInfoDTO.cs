/*
 * Request body for changing an organization's name, contact name, address and company type, keyed
 * by OrgID.
 */
namespace Elnonex.AutoPrint.Veltevik.Core
{
    /// <summary>
    /// 修改机构信息的请求参数
    /// </summary>
    public class OrgInfoDTO
    {
        public string OrgID { get; set; }

        public string OrgName { get; set; }

        public string TName { get; set; }

        public string Address { get; set; }

        public int CompanyType { get; set; }
    }
}
