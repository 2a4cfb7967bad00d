// Stand-in for the Aliyun OSS SDK client (Aliyun.OSS.OssClient), which NuGet does not serve here.
// Only the members that the project calls; it talks plain HTTP (HEAD/GET/PUT of endpoint/bucket/key)
// to the object store of stubs/ApiServer.
using System;
using System.IO;
using System.Net.Http;
using Aliyun.OSS.Common;

namespace Aliyun.OSS
{
    public class OssClient
    {
        private static readonly HttpClient _http = new HttpClient();
        private readonly string _endpoint;

        /// <summary>
        /// The access key id and secret are dropped, so every request goes out unsigned, unlike the
        /// Aliyun OSS SDK, which signs each request with them.
        /// </summary>
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            _endpoint = endpoint.TrimEnd('/');
        }

        public bool DoesObjectExist(string bucketName, string key)
        {
            using (var response = Send(HttpMethod.Head, bucketName, key, null))
            {
                return response.IsSuccessStatusCode;
            }
        }

        public OssObject GetObject(string bucketName, string key)
        {
            var response = Send(HttpMethod.Get, bucketName, key, null);
            if (!response.IsSuccessStatusCode)
            {
                response.Dispose();
                throw new OssException("Get object " + bucketName + "/" + key + " failed: " + (int)response.StatusCode);
            }
            return new OssObject(response.Content.ReadAsStream());
        }

        public void PutObject(string bucketName, string key, string fileToUpload)
        {
            using (var stream = File.OpenRead(fileToUpload))
            using (var response = Send(HttpMethod.Put, bucketName, key, new StreamContent(stream)))
            {
                if (!response.IsSuccessStatusCode)
                {
                    throw new OssException("Put object " + bucketName + "/" + key + " failed: " + (int)response.StatusCode);
                }
            }
        }

        private HttpResponseMessage Send(HttpMethod method, string bucketName, string key, HttpContent content)
        {
            var request = new HttpRequestMessage(method, _endpoint + "/" + Uri.EscapeDataString(bucketName) + "/" + Uri.EscapeDataString(key))
            {
                Content = content
            };
            return _http.Send(request, HttpCompletionOption.ResponseHeadersRead);
        }
    }

    public class OssObject
    {
        public OssObject(Stream content)
        {
            Content = content;
        }

        public Stream Content { get; }
    }
}
