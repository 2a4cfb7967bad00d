/*
 * Request body that carries a single Id for a lookup.
 */
namespace Elnonex.AutoPrint.Veltevik.Core.VO
{
    /// <summary>
    /// 按编号查询的请求参数
    /// </summary>
    public class FindModel
    {
        public string Id { get; set; }
    }
}
