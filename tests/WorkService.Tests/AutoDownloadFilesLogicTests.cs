using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Elnonex.AutoPrint.Veltevik.Core.Entitys;
using Elnonex.AutoPrint.Veltevik.WorkService.DataCore;
using Elnonex.AutoPrint.Veltevik.WorkService.DataCore.Helper;
using Tests.Shared;

namespace WorkService.Tests
{
    /// <summary>
    /// Through AutoDownloadFilesLogic as the service's start joins it, against the API stand-in.
    /// The worker runs once a process (its stop is final), so one test follows it from start to stop.
    /// </summary>
    public class AutoDownloadFilesLogicTests : IClassFixture<StandIn>
    {
        private readonly StandIn _standIn;
        /// <summary>
        /// The save folder is a not-yet-existing subfolder of a fresh temporary folder, so a
        /// climbing name would land in that temporary folder's parent.
        /// </summary>
        private readonly string _save = Path.Combine(Directory.CreateTempSubdirectory("save").FullName, "save");
        private string _message = string.Empty;

        public AutoDownloadFilesLogicTests(StandIn standIn) => _standIn = standIn;

        private static string Base64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));

        private List<T_OssStoreFilesObject> Records
        {
            // Empty while the stand-in rewrites the file.
            get => File.ReadAllText(Path.Combine(_standIn.DataFolder, "records.json")).ToObject<List<T_OssStoreFilesObject>>() ?? new();
            set => File.WriteAllText(Path.Combine(_standIn.DataFolder, "records.json"), value.Encode());
        }

        private T_OssStoreFilesObject Record(string sId, string sOrg, string sName)
        {
            _standIn.Put("key" + sId, Encoding.UTF8.GetBytes("content " + sId));
            return new T_OssStoreFilesObject { Id = sId, OrgInfoId = sOrg, FileName = sName, OssFileObjectKey = "key" + sId };
        }

        // The logic joins the save folder and a file name with '\', as on Windows.
        private string Saved(string sName) => _save + "\\" + sName;

        /// <summary>
        /// Polls every 50 ms, up to nSeconds × 20 times, then checks once more so that a condition
        /// met at the last moment still counts; for example, 10 seconds gives up to 200 polls.
        /// </summary>
        private static bool WaitFor(Func<bool> done, int nSeconds)
        {
            for (int i = 0; i < nSeconds * 20 && !done(); i++) Thread.Sleep(50);
            return done();
        }

        /// <summary>
        /// The stand-in's object store as the service reaches it over the network, where the first download of
        /// one key breaks off midway.
        /// </summary>
        private string StoreCuttingOff(string sKey)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            bool bCut = false;
            // A background thread, so the endless accept loop does not keep the test process
            // alive; it serves one request per connection.
            new Thread(() =>
            {
                while (true)
                {
                    using var client = listener.AcceptTcpClient();
                    var reader = new StreamReader(client.GetStream());
                    // The request line's second word is the path; splitting "/files/key5" on '/'
                    // gives "", "files", "key5", so index 2 is the object key.
                    string sPath = reader.ReadLine().Split(' ')[1];
                    // Skips the headers up to the blank line; the request body is never read.
                    while (reader.ReadLine() != "") { }
                    string sObjectKey = Uri.UnescapeDataString(sPath.Split('/')[2]);
                    byte[] content = File.ReadAllBytes(_standIn.ObjectPath(sObjectKey));
                    // Content-Length always announces the full size, so the client sees a short
                    // body when less is sent.
                    client.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n"));
                    // bCut stays set after the first match, so only the first request for sKey is
                    // cut; for example, "content 5" is 9 bytes and 9 / 2 = 4 bytes are sent.
                    bool bCutNow = sObjectKey == sKey && !bCut;
                    bCut |= bCutNow;
                    client.GetStream().Write(content, 0, bCutNow ? content.Length / 2 : content.Length);
                }
            }) { IsBackground = true }.Start();
            return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        [Fact]
        public void DownloadsTheOrganisationsNewFilesUntilStopped()
        {
            // Overwriting OssConfig.json sends downloads through the cutting server; bucket
            // "files" keeps request paths of the form /files/key.
            File.WriteAllText(Path.Combine(_standIn.DataFolder, "OssConfig.json"),
                new { OssFileBucketName = "files", EndPortAddress = StoreCuttingOff("key5") }.Encode());
            Records = new List<T_OssStoreFilesObject>
            {
                Record("0", "A", "a/../../escape.txt"),
                Record("1", "A", "a1.txt"),
                Record("2", "A", "a2.txt"),
                Record("3", "B", "b1.txt"),
                Record("5", "A", "cut.txt"), // broken off in the first pass, whole in the next
            };
            var logic = AutoDownloadFilesLogic.GetInstance();
            // Only records of organisation "A" should be downloaded, so b1.txt must never appear.
            Assert.True(logic.Init(Base64("A"), _save, _standIn.BaseUri, false, ref _message), _message);
            logic.StartAutoDownloadThread();

            // Exactly two records with ReadTimes 1 means a1 and a2 are done, while the climbing
            // name and the cut-off download are not counted.
            Assert.True(WaitFor(() => Records.Count(r => r.ReadTimes == 1) == 2, 10));
            Assert.Equal("content 1", File.ReadAllText(Saved("a1.txt")));
            Assert.Equal("content 2", File.ReadAllText(Saved("a2.txt")));
            Assert.Equal(new[] { "1", "2" }, Records.Where(r => r.ReadTimes == 1).Select(r => r.Id));
            Assert.False(File.Exists(Saved("b1.txt")));
            // The parent of the save folder's parent is where "a/../../escape.txt" would land if
            // joined unchecked.
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(_save)), "escape.txt")));

            // The next pass fetches only what is new, and again what broke off.
            File.Delete(Saved("a1.txt"));
            Records = Records.Append(Record("4", "A", "a3.txt")).ToList();
            // Waits up to 15 seconds for the next pass, which must also complete cut.txt now that
            // the cut-off request has been used.
            Assert.True(WaitFor(() => File.Exists(Saved("a3.txt")), 15));
            Assert.Equal("content 5", File.ReadAllText(Saved("cut.txt")));
            Assert.False(File.Exists(Saved("a1.txt")));

            // The private worker thread is read through reflection before the stop, so IsAlive can
            // be checked once EndAutoDownloadThread returns.
            var worker = (Thread)typeof(AutoDownloadFilesLogic).GetField("m_AutoDownloadThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(logic);
            logic.EndAutoDownloadThread();
            Assert.False(worker.IsAlive);
        }

        [Fact]
        public void InitRefusesAnIdThatIsNotBase64()
        {
            // "not base64!" holds a space and '!', which are not Base64 characters; the message
            // passed back is expected to carry the decoding error's "Base-64" text.
            Assert.False(AutoDownloadFilesLogic.GetInstance().Init("not base64!", _save, _standIn.BaseUri, false, ref _message));
            Assert.Contains("Base-64", _message);
        }
    }
}
