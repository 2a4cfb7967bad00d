using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Elnonex.AutoPrint.Veltevik.Core;
using Elnonex.AutoPrint.Veltevik.Core.Entitys;
using Elnonex.AutoPrint.Veltevik.WorkService.DataCore.Helper;
using FilePrintApp;
using FilePrintApp.Aop;
using Tests.Shared;
using uPLibrary.Networking.M2Mqtt;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FilePrintApp.Tests
{
    /// <summary>
    /// Through the client's non-UI classes as its windows join them, against the API stand-in and the broker on
    /// 127.0.0.1 (port: MQTT_PORT, else 1883). Settings go through ConfigHelper, which under the test host
    /// reads and writes testhost.dll.config.
    /// </summary>
    public class FilePrintAppTests : IClassFixture<StandIn>, IDisposable
    {
        /// <summary>
        /// Read once per process; a non-numeric MQTT_PORT makes int.Parse throw in the type
        /// initializer, which fails every test in the class.
        /// </summary>
        private static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("MQTT_PORT") ?? "1883");
        private readonly string _cwd = Directory.GetCurrentDirectory();
        private readonly string _root = Directory.CreateTempSubdirectory("fileprint").FullName;
        private readonly StandIn _standIn;

        public FilePrintAppTests(StandIn standIn)
        {
            _standIn = standIn;
            // data.xml lies in the working folder; the code joins the download folder and a name with '\'.
            Directory.SetCurrentDirectory(_root);
            ConfigHelper.UpdateAppConfig("BaseApiURI", standIn.BaseUri);
            ConfigHelper.UpdateAppConfig("MqttBroker", "127.0.0.1");
            ConfigHelper.UpdateAppConfig("MqttPort", Port.ToString());
            RunClass.Init();
            // Set after RunClass.Init, so any value Init gives DownloadPath is replaced by the
            // temporary Down folder; the path ends with a separator because file paths are later
            // built by appending '\' and the name.
            ConfigHelper.DownloadPath = Directory.CreateDirectory(Path.Combine(_root, "Down")).FullName + Path.DirectorySeparatorChar;
            OssHelp.LoadOssParm();
        }

        public void Dispose()
        {
            // The working directory is restored before the delete, since Windows will not delete a
            // directory that is a process's current directory.
            Directory.SetCurrentDirectory(_cwd);
            Directory.Delete(_root, true);
        }

        [Fact]
        public void FilePushedOnTheUploadTopicIsDownloaded()
        {
            // A new GUID per test keeps the topic apart from other runs that share the broker.
            string sOrgID = Guid.NewGuid().ToString();
            var pushed = new BlockingCollection<string>();
            // The handler gets the pushed text as the sender argument; the blocking queue lets the
            // test thread wait for a push raised on the MQTT client's thread.
            EventHandler handler = (s, e) => pushed.Add((string)s);
            SoftUpdate.SMSCHandler += handler;
            try
            {
                Assert.True(SoftUpdate.MqttConnect("PC_" + sOrgID));
                string sTopicsName = string.Empty;
                SoftUpdate.OnWJSCMessageProccess(sOrgID, ref sTopicsName);
                // The topic is "Org", then the id without hyphens, then "/OSSFile.UpLoad"; for
                // example, id "1a-2b" gives "Org1a2b/OSSFile.UpLoad".
                Assert.Equal("Org" + sOrgID.Replace("-", "") + "/OSSFile.UpLoad", sTopicsName);

                _standIn.Put("key1", Encoding.UTF8.GetBytes("printed page"));
                var record = new T_OssStoreFilesObject { OssFileObjectKey = "key1", FileName = "r.docx", UploadTime = DateTime.Now, UpLoadUserName = "张三" };
                Publish(sTopicsName, record.Encode());

                Assert.True(pushed.TryTake(out var sJson, TimeSpan.FromSeconds(10)));
                var fileObj = JsonHelper.ToObject<T_OssStoreFilesObject>(sJson);
                // The name is derived from the received record, while the read below derives it
                // from the original one, so passing also shows that DownFileName gives the same
                // name for both after the JSON round trip.
                Assert.True(OssHelp.OssDownFile(fileObj.OssFileObjectKey, OssHelp.DownFileName(fileObj)));
                Assert.Equal("printed page", File.ReadAllText(ConfigHelper.DownloadPath + @"\" + OssHelp.DownFileName(record)));
            }
            finally
            {
                SoftUpdate.SMSCHandler -= handler;
                // Closed in finally so that a failed assertion does not leave the static
                // connection open for the next test.
                SoftUpdate.Close();
            }
        }

        [Fact]
        public void SigningInAgainEndsTheEarlierOrganisationsPushes()
        {
            string sOrgA = Guid.NewGuid().ToString(), sOrgB = Guid.NewGuid().ToString();
            string sTopicA = string.Empty, sTopicB = string.Empty;
            var pushed = new BlockingCollection<string>();
            EventHandler handler = (s, e) => pushed.Add((string)s);
            SoftUpdate.SMSCHandler += handler;
            try
            {
                Assert.True(SoftUpdate.MqttConnect("PC_" + sOrgA));
                SoftUpdate.OnWJSCMessageProccess(sOrgA, ref sTopicA);
                // Connecting again under B's client id, then subscribing B's topic, is the sign-in
                // switch under test.
                Assert.True(SoftUpdate.MqttConnect("PC_" + sOrgB));
                SoftUpdate.OnWJSCMessageProccess(sOrgB, ref sTopicB);

                // A is published before B, so if A's push still arrived it would be taken first.
                Publish(sTopicA, "A");
                Publish(sTopicB, "B");

                Assert.True(pushed.TryTake(out var sFirst, TimeSpan.FromSeconds(10)));
                Assert.Equal("B", sFirst);
                // One more second with nothing queued shows that A's topic no longer delivers at
                // all.
                Assert.False(pushed.TryTake(out _, TimeSpan.FromSeconds(1)));
            }
            finally
            {
                SoftUpdate.SMSCHandler -= handler;
                SoftUpdate.Close();
            }
        }

        [Fact]
        public void SubscribingGivesUpWhenTheBrokerOrTheServerKeepsFailing()
        {
            var user = new CurrentUser { OrgInfoId = Guid.NewGuid().ToString() };
            try
            {
                // Binding port 0 lets the OS pick a free port; stopping the listener straight away
                // leaves a port where connections are refused.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int nDeadPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                ConfigHelper.UpdateAppConfig("MqttPort", nDeadPort.ToString());
                // Subscribe has to give up on its own within 30 seconds; Task.Run with Wait turns
                // an endless retry into a false result.
                Assert.True(Task.Run(() => OssHelp.Subscribe(user)).Wait(TimeSpan.FromSeconds(30)));

                // The stand-in does not serve the topic records, so the server refuses each topic.
                ConfigHelper.UpdateAppConfig("MqttPort", Port.ToString());
                Assert.True(Task.Run(() => OssHelp.Subscribe(user)).Wait(TimeSpan.FromSeconds(30)));
            }
            finally
            {
                SoftUpdate.Close();
            }
        }

        [Fact]
        public void ConnectionStringIsReadBackAfterEachUpdate()
        {
            ConfigHelper.UpdateConnectionStringsConfig("Files", "Data Source=a.db", "System.Data.SQLite");
            Assert.Equal("Data Source=a.db", ConfigHelper.GetConnectionStringsConfig("Files"));
            // A second write with a different value checks that the update replaces the first
            // value and is not ignored.
            ConfigHelper.UpdateConnectionStringsConfig("Files", "Data Source=b.db", "System.Data.SQLite");
            Assert.Equal("Data Source=b.db", ConfigHelper.GetConnectionStringsConfig("Files"));
        }

        /// <summary>As the server pushes: its own connection publishes once on the topic.</summary>
        private static void Publish(string sTopic, string sText)
        {
            // A client with its own random id stands in for the server, so the push comes from a
            // connection other than SoftUpdate's.
            var server = new MqttClient("127.0.0.1", Port, false, null, null, MqttSslProtocols.None);
            server.Connect("server" + Guid.NewGuid(), "", "", true, 60);
            // QoS 1 and not retained, so only clients subscribed before this call receive the
            // message.
            server.Publish(sTopic, Encoding.UTF8.GetBytes(sText), 1, false);
            server.Disconnect();
        }

        [Fact]
        public void DownloadRecordIsBackAfterInit()
        {
            // A fixed upload time keeps the name derived from the record the same on both sides of
            // the round trip.
            var record = new T_OssStoreFilesObject { OssFileObjectKey = "key2", FileName = "a.pdf", UploadTime = new DateTime(2024, 5, 6, 7, 8, 9), UpLoadUserName = "李四", UpLoadUserPhone = "13812345678" };
            ConfigHelper.FileInfos.Add(record);
            // Written as data.xml in the working folder, which is the temporary folder, joined
            // with '\' as the client does.
            XmlSerializerHelper.XmlSerializer(ConfigHelper.FileInfos, Directory.GetCurrentDirectory() + "\\data.xml");
            // Cleared so that only RunClass.Init can fill the list again.
            ConfigHelper.FileInfos = new List<T_OssStoreFilesObject>();

            RunClass.Init();

            // Assert.Single also fails if Init loaded the record twice.
            var back = Assert.Single(ConfigHelper.FileInfos);
            Assert.Equal(OssHelp.DownFileName(record), OssHelp.DownFileName(back));
            Assert.Equal(("李四", "13812345678"), (back.UpLoadUserName, back.UpLoadUserPhone));
        }

        [Fact]
        public void FileListShowsSizeAndExtension()
        {
            string sDir = Directory.CreateDirectory(Path.Combine(_root, "list")).FullName;
            File.WriteAllText(Path.Combine(sDir, "b.txt"), "hello");
            // For example, 3 × 1024 × 1024 bytes is expected as "3.00MB" and 5 bytes as "5B": the
            // MB unit counts 1024 × 1024 bytes and shows two decimals.
            File.WriteAllBytes(Path.Combine(sDir, "k#20240506070809#a.pdf"), new byte[3 * 1024 * 1024]);

            // Sorted by name so the checks do not depend on the order of the directory listing.
            var files = FileHelp.GetFileList(sDir).OrderBy(f => f.FileName).ToList();
            Assert.Equal(new[] { "b.txt", "k#20240506070809#a.pdf" }, files.Select(f => f.FileName));
            Assert.Equal(new[] { "5B", "3.00MB" }, files.Select(f => f.FileSize));
            Assert.Equal(new[] { ".txt", ".pdf" }, files.Select(f => f.FileExt));
            Assert.Equal(Path.Combine(sDir, "b.txt"), files[0].FilePath);
        }

        [Fact]
        public void DownloadRefusesANameLeavingTheFolder()
        {
            _standIn.Put("key3", Encoding.UTF8.GetBytes("secret"));

            // The name climbs out of the Down folder; the download must return false and leave no
            // file in the temporary root.
            Assert.False(OssHelp.OssDownFile("key3", "../../../evil.txt"));
            Assert.False(File.Exists(Path.Combine(_root, "evil.txt")));
        }
    }
}
