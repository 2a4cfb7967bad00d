/*
 * Runs the issuing singleton end to end. Each test writes a release folder under its own temp root
 * and initialises the logic with the StandIn fixture's BaseUri as the API address and a broker on
 * 127.0.0.1. It then calls Issue and checks three things: the JSON announcement that a separate
 * subscriber receives on the app's .Update topic, the objects left in the store, and the last
 * progress message. Messages is static and cleared by each test's constructor, so these tests
 * depend on the assembly-wide attribute that turns off parallel runs. The Guid in the app name
 * keeps each test's topic and client ids apart on the shared broker.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Fentato.ZqbSystem.Core.VO;
using Fentato.ZqbSystem.WorkUnit.DataCore;
using Elnonex.AutoPrint.Veltevik.WorkService.DataCore.Helper;
using MQTTClient;
using Tests.Shared;
using uPLibrary.Networking.M2Mqtt;

namespace DataCore.Tests
{
    /// <summary>
    /// Through SoftWareVersionIssueLogic against the API stand-in and the broker on 127.0.0.1 (port: MQTT_PORT, else 1883).
    /// </summary>
    public class IssueLogicTests : IClassFixture<StandIn>, IDisposable
    {
        /// <summary>
        /// Filled under a lock by the handler that the static constructor registers on the
        /// singleton, so every read here locks as well.
        /// </summary>
        private static readonly List<SoftIssueMessageProccessEvents> Messages = new();
        /// <summary>
        /// A value of MQTT_PORT that is not a number makes int.Parse throw in the type initialiser,
        /// which fails every test in the class.
        /// </summary>
        private static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("MQTT_PORT") ?? "1883");
        private readonly StandIn _standIn;
        /// <summary>
        /// A fresh temp folder per test instance, removed with all its contents in Dispose.
        /// </summary>
        private readonly string _root = Directory.CreateTempSubdirectory("issue").FullName;
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so the topic and client ids below
        /// differ from test to test.
        /// </summary>
        private readonly string _appName = "App" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// The receive handler runs on the MQTT client's side, and the collection lets Announcement
        /// wait for it with a timeout instead of polling.
        /// </summary>
        private readonly BlockingCollection<string> _announced = new();
        /// <summary>
        /// Plain TCP with no certificates, on the same broker the issuing logic is given in Init.
        /// </summary>
        private readonly MqttClient _subscriber = new("127.0.0.1", Port, false, null, null, MqttSslProtocols.None);
        /// <summary>
        /// Passed by ref to each Init and used as the assertion text, so a failed Init shows its
        /// reason.
        /// </summary>
        private string _message = string.Empty;

        static IssueLogicTests()
        {
            SoftWareVersionIssueLogic.GetInstance().RegisterMessageProccessEvents((s, e) => { lock (Messages) Messages.Add(e); }, null);
        }

        public IssueLogicTests(StandIn standIn)
        {
            _standIn = standIn;
            // Each test constructs a new instance, so clearing here leaves only messages raised by
            // the current test.
            lock (Messages) Messages.Clear();
            _subscriber.MqttMsgPublishReceived += (s, e) => _announced.Add(Encoding.UTF8.GetString(e.Message));
            // The client id differs from the "issue" + app name id passed to Init, because an MQTT
            // broker drops an existing connection when another connects with the same client id.
            _subscriber.Connect("sub" + _appName, "", "", true, 60);
            // The subscription is made before any test calls Issue, so the announcement cannot
            // arrive before anyone listens; the QoS level is 1.
            _subscriber.Subscribe(new[] { "NorraRio/SoftWareVersion/" + _appName + ".Update" }, new byte[] { 1 });
        }

        public void Dispose()
        {
            _subscriber.Disconnect();
            Directory.Delete(_root, true);
        }

        private string ReleaseFolder(params string[] names)
        {
            string sFolder = Directory.CreateDirectory(Path.Combine(_root, "release")).FullName;
            // Each file holds "content of " plus its name, which lets tests compare downloaded or
            // stored bytes with the name alone.
            foreach (var name in names) File.WriteAllText(Path.Combine(sFolder, name), "content of " + name);
            // The logic joins the folder and a file name with '\': with the separator at the end that stays inside.
            return sFolder + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Only the folder and API address change between tests. A false result leaves the reason
        /// in _message, as InitFailsWhenTheApiIsUnreachable shows.
        /// </summary>
        private bool Init(string sFolder, string sApiUri) =>
            SoftWareVersionIssueLogic.GetInstance().Init(_appName, "2.0", "test", 1, sFolder, sApiUri, "127.0.0.1", Port,
                false, 0, 1, 3, "issue" + _appName, "", "", true, 60, false, ref _message);

        private SoftWareVersionUpdate Announcement()
        {
            // Fails the test if nothing arrives within 10 seconds; the payload is JSON decoded to
            // a SoftWareVersionUpdate.
            Assert.True(_announced.TryTake(out var sJson, TimeSpan.FromSeconds(10)));
            return sJson.ToObject<SoftWareVersionUpdate>();
        }

        /// <summary>
        /// The fixture's path for a dummy key "x" only locates the folder holding all objects; each
        /// file name is unescaped back to a key so it can be compared with OssKeyName.
        /// </summary>
        private string[] StoredKeys() =>
            Directory.GetFiles(Path.GetDirectoryName(_standIn.ObjectPath("x"))).Select(p => Uri.UnescapeDataString(Path.GetFileName(p))).ToArray();

        [Fact]
        public void ZippedReleaseIsAnnouncedAndInstallsThroughTheUpdater()
        {
            string sFolder = ReleaseFolder("a.dll", "b.dll");
            Assert.True(Init(sFolder, _standIn.BaseUri), _message);
            // With true, the whole folder is announced as one .zip whose size must equal the
            // stored object's length.
            SoftWareVersionIssueLogic.GetInstance().Issue(true);

            var release = Announcement();
            var file = Assert.Single(release.Files);
            Assert.EndsWith(".zip", file.FileName);
            Assert.Contains(file.OssKeyName, StoredKeys());
            Assert.Equal(new FileInfo(_standIn.ObjectPath(file.OssKeyName)).Length, file.FileSize);
            lock (Messages) Assert.Equal(3u, Messages.Last().GetMsgType());

            // The announcement, handed to the updater, puts the released files into the app folder.
            string sDownload = Directory.CreateDirectory(Path.Combine(_root, "down")).FullName;
            string sApp = Directory.CreateDirectory(Path.Combine(_root, "app")).FullName;
            var updater = SoftWareVersionUpdateLogic.GetInstance();
            // The announcement JSON goes first, followed by the names and folders, in the same
            // argument shape that UpdateLogicTests passes, so issuing and updating are tested as
            // one round trip.
            Assert.True(updater.Init(new[] { release.Encode(), "MyApp", "MyAppSetup", sDownload, sApp }, _standIn.BaseUri, false, ref _message), _message);
            updater.VersionUpdate(ref _message);
            Assert.Equal("content of a.dll", File.ReadAllText(Path.Combine(sApp, "a.dll")));
            Assert.Equal("content of b.dll", File.ReadAllText(Path.Combine(sApp, "b.dll")));
        }

        [Fact]
        public void UnzippedReleaseUploadsEachTopLevelFile()
        {
            Assert.True(Init(ReleaseFolder("c.dll", "d.dll"), _standIn.BaseUri), _message);
            SoftWareVersionIssueLogic.GetInstance().Issue(false);

            var files = Announcement().Files;
            // The names are sorted before comparing because the order in which files are announced
            // is not asserted.
            Assert.Equal(new[] { "c.dll", "d.dll" }, files.Select(f => f.FileName).OrderBy(n => n));
            Assert.All(files, f => Assert.Equal("content of " + f.FileName, File.ReadAllText(_standIn.ObjectPath(f.OssKeyName))));
        }

        [Fact]
        public void UnreachableBrokerAtTheAnnouncementIsReportedAsError()
        {
            Assert.True(Init(ReleaseFolder("e.dll"), _standIn.BaseUri), _message);
            // The broker is out of reach when the release is announced: the reconnect fails.
            Assert.True(MqttClientHelper<string>.GetInstance().Init("127.0.0.1", 1, false, 0, 1, MqttContract.DataType.JSONType, ref _message));
            SoftWareVersionIssueLogic.GetInstance().Issue(false);

            lock (Messages) Assert.Equal(255u, Messages.Last().GetMsgType());
            // One second of silence on the real broker confirms that no announcement went out.
            Assert.False(_announced.TryTake(out _, TimeSpan.FromSeconds(1)));
        }

        [Fact]
        public void MissingReleaseFolderIsANoOp()
        {
            // The folder is never created, yet Init still succeeds, and Issue then raises no
            // progress message at all.
            Assert.True(Init(Path.Combine(_root, "none"), _standIn.BaseUri), _message);
            SoftWareVersionIssueLogic.GetInstance().Issue(true);

            lock (Messages) Assert.Empty(Messages);
            Assert.False(_announced.TryTake(out _, TimeSpan.FromSeconds(1)));
        }

        [Fact]
        public void InitFailsWhenTheApiIsUnreachable()
        {
            // Port 1 on the loopback address has no API behind it; ReleaseFolder with no names
            // leaves an empty folder.
            Assert.False(Init(ReleaseFolder(), "http://127.0.0.1:1/"));
            Assert.NotEmpty(_message);
        }
    }
}
