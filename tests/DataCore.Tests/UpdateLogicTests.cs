/*
 * Drives the update singleton the way a command-line updater would. A test stores release bytes
 * through StandIn.Put and encodes a release with Release. It passes that release, "MyApp",
 * "MyAppSetup" and the folders as the argument array to Init, then runs VersionUpdate and checks
 * the files, the started programs and the progress messages. Messages is static, filled by a
 * handler registered once in the static constructor and cleared by each test's constructor.
 * Programs are shell scripts with a run bit, and one test reads /proc/self/fd, so the tests assume
 * a Linux host. The assembly attribute below turns off parallel runs in the whole assembly, which
 * both classes need because they share singletons and static lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using Fentato.ZqbSystem.Core.VO;
using Fentato.ZqbSystem.WorkUnit.DataCore;
using Elnonex.AutoPrint.Veltevik.WorkService.DataCore.Helper;
using Tests.Shared;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataCore.Tests
{
    /// <summary>
    /// Through SoftWareVersionUpdateLogic as the console updater joins it, against the API stand-in.
    /// </summary>
    public class UpdateLogicTests : IClassFixture<StandIn>, IDisposable
    {
        /// <summary>
        /// Written to under a lock by the registered handler; Steps and the assertions lock it too.
        /// </summary>
        internal static readonly List<SoftUpdateMessageProccessEvents> Messages = new();
        private readonly StandIn _standIn;
        private readonly string _root = Directory.CreateTempSubdirectory("update").FullName;
        private readonly string _downloadDir;
        private readonly string _appDir;
        private string _message = string.Empty;

        static UpdateLogicTests()
        {
            SoftWareVersionUpdateLogic.GetInstance().RegisterMessageProccessEvents((s, e) => { lock (Messages) Messages.Add(e); }, null);
        }

        public UpdateLogicTests(StandIn standIn)
        {
            _standIn = standIn;
            // New download and app folders per test, both inside _root so Dispose removes them.
            _downloadDir = Directory.CreateDirectory(Path.Combine(_root, "down")).FullName;
            _appDir = Directory.CreateDirectory(Path.Combine(_root, "app")).FullName;
            lock (Messages) Messages.Clear();
        }

        public void Dispose() => Directory.Delete(_root, true);

        /// <summary>
        /// Builds a zip in memory with one text entry per pair.
        /// </summary>
        internal static byte[] Zip(params (string Name, string Text)[] entries)
        {
            var stream = new MemoryStream();
            // leaveOpen is true so the MemoryStream outlives the archive. Disposing the archive
            // writes the zip's central directory, so ToArray must come after this block or the
            // bytes would not open as an archive.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var (name, text) in entries)
                {
                    // Each entry's writer is disposed before the next entry is made, since a
                    // ZipArchive in Create mode allows only one open entry stream at a time.
                    using var writer = new StreamWriter(zip.CreateEntry(name).Open());
                    writer.Write(text);
                }
            }
            return stream.ToArray();
        }

        /// <summary>A program that the updater can start: a shell script with its run bit.</summary>
        internal static void WriteProgram(string sPath, string sMarker)
        {
            // When run, the script writes "started" into the marker file, which WaitFor then
            // detects.
            File.WriteAllText(sPath, "#!/bin/sh\necho started > '" + sMarker + "'\n");
            // 0b111_101_101 is octal 755, read/write/run for the owner and read/run for group and
            // others; File.SetUnixFileMode throws on Windows.
            File.SetUnixFileMode(sPath, (UnixFileMode)0b111_101_101);
        }

        internal static bool WaitFor(string sPath)
        {
            // At most 100 tries 50 ms apart, about 5 seconds in all; the final File.Exists also
            // catches a file that appears during the last sleep.
            for (int i = 0; i < 100 && !File.Exists(sPath); i++) Thread.Sleep(50);
            return File.Exists(sPath);
        }

        /// <summary>
        /// Encodes a release with one file. The tests pass update type 1 where the file is an
        /// archive to unpack and 2 where it is an installer to run, with the key naming the stored
        /// object and the size in bytes.
        /// </summary>
        private string Release(int nUpdateType, string sFileName, string sKey, long nSize) =>
            new SoftWareVersionUpdate
            {
                Version = "1.0.1",
                Description = "test",
                UpdateType = nUpdateType,
                Files = new List<UpdateFiles> { new UpdateFiles { FileName = sFileName, OssKeyName = sKey, FileSize = nSize } }
            }.Encode();

        private bool Init(params string[] args) =>
            SoftWareVersionUpdateLogic.GetInstance().Init(args, _standIn.BaseUri, false, ref _message);

        private List<string> Steps()
        {
            lock (Messages)
            {
                // Drops every 2:0 message, then turns the rest into "type:subtype" text.
                var steps = Messages.Where(m => m.GetMsgType() != 2 || m.GetSubType() != 0)
                    .Select(m => m.GetMsgType() + ":" + m.GetSubType()).ToList();
                // Merges equal neighbours, so 1:0, 2:1, 2:1, 2:0, 2:1, 2:2 becomes 1:0, 2:1, 2:2,
                // because the 2:1 entries around the removed 2:0 become adjacent.
                return steps.Where((s, i) => i == 0 || steps[i - 1] != s).ToList();
            }
        }

        [Fact]
        public void FileUpdateCopiesUnpackedFilesAndRestartsTheApp()
        {
            byte[] zip = Zip(("a.txt", "A"), ("b.txt", "B"));
            // The fixture is shared by every test in the class, so each test uses its own key
            // suffix (K1 to K6) to keep stored objects apart.
            _standIn.Put("MyAppUpdate.zipK1", zip);
            string sMarker = Path.Combine(_root, "restarted");
            // On Unix a backslash is an ordinary file-name character, so this creates a file named
            // app\MyApp.exe beside the app folder. The marker appears only if the updater starts
            // that exact path.
            WriteProgram(_appDir + "\\MyApp.exe", sMarker);

            Assert.True(Init(Release(1, "MyAppUpdate.zip", "MyAppUpdate.zipK1", zip.Length), "MyApp", "MyAppSetup", _downloadDir, _appDir), _message);
            Assert.True(SoftWareVersionUpdateLogic.GetInstance().VersionUpdate(ref _message), _message);

            Assert.Equal("A", File.ReadAllText(Path.Combine(_appDir, "a.txt")));
            Assert.Equal("B", File.ReadAllText(Path.Combine(_appDir, "b.txt")));
            // Whatever was downloaded must not remain in the download folder after the update.
            Assert.Empty(Directory.GetFiles(_downloadDir));
            Assert.True(WaitFor(sMarker));
            // The full order of steps for an archive update, ending with 3:0 once the app has been
            // started again.
            Assert.Equal(new[] { "1:0", "2:1", "2:2", "2:3", "2:5", "2:6", "3:0" }, Steps());
        }

        [Fact]
        public void SevenZipUpdateUnpacksAndReleasesTheArchive()
        {
            // A .7z holding c.txt with the text "C".
            byte[] archive = Convert.FromBase64String("N3q8ryccAATTPb3xBQAAAAAAAABSAAAAAAAAADdZR/wBAABDAAEEBgABCQUABwsBAAEhIQEADAEACAoBp//XPQAABQEZDAAAAAAAAAAAAAAAABENAGMALgB0AHgAdAAAABQKAQBh/gpT04vdARUGAQAggKSBAAA=");
            _standIn.Put("MyAppUpdate.7zK6", archive);

            // Calls Init directly so it can pass false as the optional last parameter, which the
            // Init helper leaves out.
            Assert.True(SoftWareVersionUpdateLogic.GetInstance().Init(new[] { Release(1, "MyAppUpdate.7z", "MyAppUpdate.7zK6", archive.Length), "MyApp", "MyAppSetup", _downloadDir, _appDir }, _standIn.BaseUri, false, ref _message, false), _message);
            Assert.True(SoftWareVersionUpdateLogic.GetInstance().VersionUpdate(ref _message), _message);

            Assert.Equal("C", File.ReadAllText(Path.Combine(_appDir, "c.txt")));
            // Where an open file can't be deleted the archive must be closed before it is: no handle of this process is left on it.
            Assert.DoesNotContain(Directory.GetFiles("/proc/self/fd"), fd => new FileInfo(fd).LinkTarget?.Contains("MyAppUpdate.7z") == true);
        }

        [Fact]
        public void InstallerUpdateRunsTheDownloadedInstaller()
        {
            string sMarker = Path.Combine(_root, "installed");
            // Like the app above, this lands beside the download folder as a file named
            // down\Setup.exe.
            string sInstaller = _downloadDir + "\\Setup.exe";
            WriteProgram(sInstaller, sMarker);
            byte[] script = File.ReadAllBytes(sInstaller);
            _standIn.Put("Setup.exeK2", script);
            File.WriteAllBytes(sInstaller, Array.Empty<byte>()); // keeps its run bit; the download fills it

            // The argument list ends after the download folder, so this installer release has no
            // app folder.
            Assert.True(Init(Release(2, "Setup.exe", "Setup.exeK2", script.Length), "MyApp", "Setup", _downloadDir), _message);
            Assert.True(SoftWareVersionUpdateLogic.GetInstance().VersionUpdate(ref _message), _message);

            Assert.True(WaitFor(sMarker));
            // Steps is read twice; each call rebuilds the list from Messages under the lock.
            Assert.Contains("2:4", Steps());
            Assert.Equal("3:0", Steps().Last());
        }

        [Fact]
        public void MissingReleaseFileFailsWithMessage()
        {
            // Gone.zipK3 is never stored, so Init succeeds but the download in VersionUpdate finds
            // nothing.
            Assert.True(Init(Release(1, "Gone.zip", "Gone.zipK3", 10), "MyApp", "MyAppSetup", _downloadDir, _appDir), _message);
            Assert.False(SoftWareVersionUpdateLogic.GetInstance().VersionUpdate(ref _message));

            lock (Messages)
            {
                // A step message must carry the not-found text, and no type 3 message may follow.
                Assert.Contains(Messages, m => (m.GetMsgObject() as SoftUpdateMessageProccessEvents.StepItem)?.Message.Contains("文件不存在或者已被删除") == true);
                Assert.DoesNotContain(Messages, m => m.GetMsgType() == 3);
            }
            // Nothing is copied into the app folder when the download fails.
            Assert.Empty(Directory.GetFileSystemEntries(_appDir));
        }

        [Theory]
        [InlineData(false)] // the release file is no archive
        [InlineData(true)]  // the app folder is not there
        public void FailedUnpackOrCopyFailsTheUpdate(bool bArchive)
        {
            byte[] content = bArchive ? Zip(("a.txt", "A")) : Encoding.UTF8.GetBytes("no archive");
            // Appending the bool gives the keys Bad.zipK5False and Bad.zipK5True, so the two cases
            // do not overwrite each other in the shared store.
            _standIn.Put("Bad.zipK5" + bArchive, content);
            // In the true case, the archive is valid but the target folder does not exist, so the
            // copy step is what fails.
            string sAppDir = bArchive ? Path.Combine(_root, "none") : _appDir;

            Assert.True(Init(Release(1, "Bad.zip", "Bad.zipK5" + bArchive, content.Length), "MyApp", "MyAppSetup", _downloadDir, sAppDir), _message);
            Assert.False(SoftWareVersionUpdateLogic.GetInstance().VersionUpdate(ref _message));
            lock (Messages)
            {
                Assert.Contains(Messages, m => m.GetMsgType() == 255);
                Assert.DoesNotContain(Messages, m => m.GetMsgType() == 3);
            }
        }

        /// <summary>A window's thread: what is posted to it waits until the blocked thread is free.</summary>
        private sealed class WindowContext : SynchronizationContext
        {
            /// <summary>
            /// Post discards the callback. Any continuation that Init schedules back onto the
            /// captured context therefore never runs, and the thread stays blocked instead of
            /// finishing.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { }
        }

        [Fact]
        public void InitCompletesOnAWindowsThread()
        {
            bool bInit = false;
            var window = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowContext());
                bInit = Init(Release(1, "MyAppUpdate.zip", "MyAppUpdate.zipK4", 1), "MyApp", "MyAppSetup", _downloadDir, _appDir);
            }) { IsBackground = true };
            window.Start();

            // Join returns false after 10 seconds if Init is stuck; bInit is read only after a
            // successful Join.
            Assert.True(window.Join(TimeSpan.FromSeconds(10)) && bInit, _message);
        }

        [Theory]
        [InlineData("命令行少了输入参数", "{}", "MyApp", "MyAppSetup")]
        [InlineData("请在命令行输入应用程序的安装路径", "{\"UpdateType\":1}", "MyApp", "MyAppSetup", "down")]
        [InlineData("命令行输入应用程序版本升级参数少了", "{not json", "MyApp", "MyAppSetup", "down")]
        public void InitRefusesBadArguments(string sExpected, params string[] args)
        {
            Assert.False(Init(args));
            // Each refusal is expected to explain itself in _message with the given text.
            Assert.Contains(sExpected, _message);
        }
    }
}
