/*
 * Runs a console updater that waits one second, reads a debug flag and a base API address from
 * appsettings.json in the current directory, and hands them with the command-line arguments to the
 * SoftWareVersionUpdateLogic singleton. A message handler is registered first, then Init runs, and
 * VersionUpdate runs only if Init returns true. Progress comes back through OnMessageProccess,
 * which prints each message and, in debug mode, also appends it to a daily log file. After the try
 * block, including when an exception was caught, ProcessHelper.KillProcess is called.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Extensions.Configuration;
using Fentato.ZqbSystem.WorkUnit.DataCore;
using Fentato.ZqbSystem.WorkUnit.DataCore.Helper;

namespace SoftWareUpdatorApp {
    class Program {
        /// <summary>
        /// Set once in Main before the handler is registered, then read by OnMessageProccess on
        /// every message to decide whether to write to the log file.
        /// </summary>
        static bool IsDebug{get;set;}
        static void Main(string[] args)
        {
            try {
                Thread.Sleep(1000);
                string sMessage=string.Empty;
                var builder = new ConfigurationBuilder().SetBasePath(Directory.GetCurrentDirectory()).AddJsonFile("appsettings.json");
                IConfigurationRoot configuration = builder.Build();
                // A missing key gives null, which Convert.ToBoolean turns into false; text other
                // than true or false throws FormatException, which the outer catch reports.
                IsDebug=Convert.ToBoolean(configuration.GetSection("Logging").GetSection("IsDebug").Value);
                string baseApiURL=configuration.GetSection("ConnectionStrings").GetSection("BaseApiURI").Value;
                
                // Registering before Init lets messages raised during Init and VersionUpdate reach
                // the handler.
                SoftWareVersionUpdateLogic.GetInstance().RegisterMessageProccessEvents(new SoftUpdateMessageProccessEventsHandler(OnMessageProccess),null);
                // Init and VersionUpdate report failure text through the shared sMessage string, which
                // is printed only when Init returns false.
                if(SoftWareVersionUpdateLogic.GetInstance().Init(args,baseApiURL,IsDebug,ref sMessage))
                {
                    SoftWareVersionUpdateLogic.GetInstance().VersionUpdate(ref sMessage);
                }
                else
                {
                    Console.WriteLine("更新程序初始化失败："+sMessage);
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine("更新程序执行错误E："+ex.Message+ex.StackTrace);
            }
            ProcessHelper.KillProcess("",true);
        }
        static void OnMessageProccess(object sender,SoftUpdateMessageProccessEvents e)
        {
            // Logs go under the executable's directory, while appsettings.json is read from the
            // current directory; the two can differ.
            string path = AppContext.BaseDirectory;
            // Message types other than TotalSteps, OnGoing, Compelete and Error are ignored.
            switch(e.GetMsgType())
            {
                case SoftUpdateMessageProccessEvents.TotalSteps:
                    // Log lines use a backslash separator and one file per day, named from the
                    // date in yyyy-MM-dd form.
                    if(IsDebug)
                      Log.WriteLog(path + "\\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "SoftIssueMessage----TotalSteps:" + e.GetMsgObject().ToString());
                    Console.WriteLine("SoftWareVersionUpdateLogic----TotalSteps:"+e.GetMsgObject().ToString());
                    break;
                case SoftUpdateMessageProccessEvents.OnGoing:
                    // For OnGoing the message object is cast to StepItem; any other payload
                    // throws InvalidCastException inside the handler.
                    SoftUpdateMessageProccessEvents.StepItem item=(SoftUpdateMessageProccessEvents.StepItem)e.GetMsgObject();
                    if(IsDebug)
                       Log.WriteLog(path + "\\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "SoftIssueMessage----OnGoing:" + item.Step.ToString()+" "+item.Message);
                    Console.WriteLine("SoftWareVersionUpdateLogic----OnGoing:"+item.Step.ToString()+" "+item.Message);
                    break;
                case SoftUpdateMessageProccessEvents.Compelete:
                    if(IsDebug)
                       Log.WriteLog(path + "\\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "SoftIssueMessage----Compelete:" + e.GetMsgObject().ToString());
                    Console.WriteLine("SoftWareVersionUpdateLogic----Compelete:"+e.GetMsgObject().ToString());
                    break;
                case SoftUpdateMessageProccessEvents.Error:
                    if(IsDebug)
                        Log.WriteLog(path + "\\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "SoftIssueMessage----Error:" + e.GetMsgObject().ToString());
                    Console.WriteLine("SoftWareVersionUpdateLogic----Error:"+e.GetMsgObject().ToString());
                    break;
            }
            
        }
    }
}
