/*
 * Registration outcome: Ret tells whether it succeeded, and OrgID holds the new organization's ID.
 */
namespace Elnonex.AutoPrint.Veltevik.Core.VO
{
    /// <summary>
    /// 注册结果：是否成功及新机构编号
    /// </summary>
    public class RegResult
    {
        public bool Ret { get; set; }

        public string OrgID { get; set; }
    }
}
