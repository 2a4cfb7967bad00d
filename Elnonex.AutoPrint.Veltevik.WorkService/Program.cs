/*
 * Hosts the download logic as a console process: Init must succeed before the download thread
 * starts, and the main thread then blocks until a stop signal arrives, ending the thread before
 * exit code 0.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Elnonex.AutoPrint.Veltevik.WorkService.DataCore;
using Microsoft.Extensions.Configuration;

// 自动下载服务：读取 appsettings.json，启动自动下载线程，Ctrl+C 或 SIGTERM 时结束
var config = new ConfigurationBuilder().SetBasePath(Directory.GetCurrentDirectory()).AddJsonFile("appsettings.json").Build();
string sMessage = string.Empty;
var logic = AutoDownloadFilesLogic.GetInstance();
// Convert.ToBoolean turns a missing IsDebug key into false but throws on text other than true or
// false.
if (!logic.Init(config["OrgIDBase64"], config["SaveFileRootPath"], config["ConnectionStrings:BaseApiURI"],
    Convert.ToBoolean(config["Logging:IsDebug"]), ref sMessage))
{
    Console.WriteLine("自动下载服务初始化失败：" + sMessage);
    return 1;
}

var stopped = new ManualResetEventSlim();
// Setting Cancel stops the runtime from ending the process at once, so Wait returns and
// EndAutoDownloadThread runs.
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stopped.Set(); });
Console.CancelKeyPress += (s, e) => { e.Cancel = true; stopped.Set(); };

logic.StartAutoDownloadThread();
Console.WriteLine("自动下载服务已启动，保存到：" + Path.GetFullPath(config["SaveFileRootPath"]));
stopped.Wait();
logic.EndAutoDownloadThread();
Console.WriteLine("自动下载服务已停止");
return 0;
