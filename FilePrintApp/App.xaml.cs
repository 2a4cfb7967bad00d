/*
 * Runs the WPF app as a single instance. On startup it hooks logging for unhandled UI-thread
 * exceptions and shuts down if another process with the same name is running. On exit it closes
 * SoftUpdate before the normal exit.
 */
using System.Diagnostics;
using System.Windows;

namespace FilePrintApp
{
    using System;
    using System.Linq;
    using System.Windows.Threading;
    using FilePrintApp.Aop;
    using LogTools;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private readonly string path = System.AppContext.BaseDirectory + "\\Error";
        protected override void OnStartup(StartupEventArgs e)
        {
            Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler( Current_DispatcherUnhandledException);
            // The count includes this process, so more than one match means another copy is
            // already running. Returning before base.OnStartup keeps the Startup event from being
            // raised.
            if (Process.GetProcesses().Where(p => p.ProcessName.Equals("FilePrintApp")).Count() > 1)
            {
                Current.Shutdown();
                return;
            }
            base.OnStartup(e);
        }
        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Type, message and full text with stack trace are written as three separate log
            // entries.
            Logger.Error(e.Exception.GetType().ToString());
            Logger.Error(e.Exception.Message);
            Logger.Error(e.Exception.ToString());
        }
        protected override void OnExit(ExitEventArgs e)
        {
            SoftUpdate.Close();
            base.OnExit(e);
        }
    }
}
