using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;

namespace Tests.Shared
{
    /// <summary>
    /// The API stand-in (stubs/ApiServer), started in-process on a free port of 127.0.0.1 with an empty data folder.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private readonly WebApplication _app;

        public StandIn()
        {
            DataFolder = Directory.CreateTempSubdirectory("standin").FullName;
            File.WriteAllText(Path.Combine(DataFolder, "OssConfig.json"), "{\"OssFileBucketName\":\"files\",\"OssDomainName\":\"http://oss.local/files\"}");
            File.WriteAllText(Path.Combine(DataFolder, "records.json"), "[]");
            // Port 0 lets the OS choose a free port; the actual address is read back from Urls
            // once the app has started.
            _app = ApiServer.Create(new[] { "--urls=http://127.0.0.1:0", "--DataFolder=" + DataFolder });
            _app.StartAsync().Wait();
            // The trailing slash makes relative paths appended by clients land under the root.
            BaseUri = _app.Urls.First() + "/";
        }

        public string DataFolder { get; }

        public string BaseUri { get; }

        /// <summary>
        /// The key is escaped so that characters such as '/' stay inside one file name; the "files"
        /// folder matches the bucket name in OssConfig.json.
        /// </summary>
        public string ObjectPath(string sKey) => Path.Combine(DataFolder, "store", "files", Uri.EscapeDataString(sKey));

        public void Put(string sKey, byte[] content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ObjectPath(sKey)));
            File.WriteAllBytes(ObjectPath(sKey), content);
        }

        public void Dispose()
        {
            _app.StopAsync().Wait();
        }
    }
}
