/*
 * Sends HTTP calls and returns each response body as text. Every public method builds the address
 * with GetUri and passes the request to SendAsync, which adds a Bearer header when a token is
 * given and reads the body. BaseUri is shared static state that starts empty, so it has to be set,
 * as RunClass.Init does, before relative paths resolve. Status codes are not checked, so callers
 * have to tell success from the parsed body.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Elnonex.AutoPrint.Veltevik.WorkService.DataCore.Helper
{
    /// <summary>
    /// 服务端API调用：相对地址拼在BaseUri之后，对象以JSON提交，返回响应文本；不回到调用方线程继续，窗口线程可以阻塞等待 .Result
    /// </summary>
    public static class ClientHelp
    {
        /// <summary>
        /// One client is shared by every call for the life of the process, so connections are
        /// reused rather than opened per request.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient();

        /// <summary>
        /// 服务端API地址
        /// </summary>
        public static string BaseUri { get; set; } = string.Empty;

        /// <summary>
        /// POST：字符串原样提交，其他对象转为JSON提交
        /// </summary>
        public static async Task<string> TryPostAsync(string sUrl, object data, string sToken = "")
        {
            // A string goes out as the body unchanged, so JSON that is already encoded is not
            // quoted a second time; any other object, a Dictionary included, is serialized by
            // JsonHelper.Encode.
            string sBody = data as string ?? JsonHelper.Encode(data);
            var request = new HttpRequestMessage(HttpMethod.Post, GetUri(BaseUri, sUrl))
            {
                Content = new StringContent(sBody, Encoding.UTF8, "application/json")
            };
            return await SendAsync(request, sToken).ConfigureAwait(false);
        }

        /// <summary>
        /// GET：字典作为查询参数
        /// </summary>
        public static Task<string> TryGetAsync(string sUrl, Dictionary<string, string> query, string sToken = "")
        {
            return SendAsync(new HttpRequestMessage(HttpMethod.Get, GetUri(BaseUri, sUrl, query)), sToken);
        }

        /// <summary>
        /// GET 服务端API的页面：字典作为查询参数
        /// </summary>
        public static Task<string> TryGetHTMLAsync(string sUrl, Dictionary<string, string> query)
        {
            // Same as TryGetAsync, but it never sends a token.
            return TryGetAsync(sUrl, query);
        }

        /// <summary>
        /// GET 另一站点的页面：sPath 拼在 sBaseUrl 之后
        /// </summary>
        public static Task<string> TryGetHTMLAsync(string sBaseUrl, string sPath)
        {
            // Resolves against sBaseUrl instead of BaseUri and sends no query and no token.
            return SendAsync(new HttpRequestMessage(HttpMethod.Get, GetUri(sBaseUrl, sPath)), "");
        }

        private static async Task<string> SendAsync(HttpRequestMessage request, string sToken)
        {
            // A null or empty token leaves the Authorization header unset.
            if (!string.IsNullOrEmpty(sToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", sToken);
            }
            // The response is disposed once its body is read; a 404 or 500 body is returned the
            // same way as a success.
            using (var response = await _client.SendAsync(request).ConfigureAwait(false))
            {
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        private static string GetUri(string sBaseUrl, string sUrl, Dictionary<string, string> query = null)
        {
            string sUri = sBaseUrl.TrimEnd('/') + "/" + sUrl.TrimStart('/');
            if (query != null && query.Count > 0)
            {
                // Keys and values are percent-escaped, and a null value becomes empty; "a?x=1"
                // with {phone: 13} gives "a?x=1&phone=13".
                sUri += (sUri.Contains('?') ? "&" : "?") + string.Join("&",
                    query.Select(kv => System.Uri.EscapeDataString(kv.Key) + "=" + System.Uri.EscapeDataString(kv.Value ?? "")));
            }
            return sUri;
        }
    }
}
