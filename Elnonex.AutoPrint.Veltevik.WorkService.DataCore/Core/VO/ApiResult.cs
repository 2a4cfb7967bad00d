/*
 * Generic envelope for a server API reply, carrying a status Code, a Message text and a typed Data
 * payload.
 */
namespace Elnonex.AutoPrint.Veltevik.Core.VO
{
    /// <summary>
    /// 服务端API返回结果：Code 为 0 表示成功
    /// </summary>
    public class ApiResult<T>
    {
        public int Code { get; set; }

        public string Message { get; set; }

        public T Data { get; set; }
    }
}
