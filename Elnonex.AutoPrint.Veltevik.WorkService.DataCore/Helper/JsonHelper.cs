/*
 * Thin extension wrappers over Newtonsoft.Json that turn server replies into typed objects and
 * request objects into JSON.
 */
using Newtonsoft.Json;

namespace Elnonex.AutoPrint.Veltevik.WorkService.DataCore.Helper
{
    /// <summary>
    /// JSON 序列化与反序列化
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// JSON 文本转为对象，文本无法解析时返回默认值
        /// </summary>
        public static T ToObject<T>(this string sJson)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(sJson);
            }
            catch (JsonException)
            {
                // Only JsonException is caught, so malformed text gives null for reference types
                // and 0 or false for value types.
                return default(T);
            }
        }

        /// <summary>
        /// 对象转为 JSON 文本
        /// </summary>
        public static string Encode(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
