/*
 * Looks up and controls processes and Windows services: it finds a running process by name, kills
 * a named process or the current one, starts an executable from its own folder, and reports a
 * service's state as a number. Every method is static and keeps no state. Each name lookup takes a
 * fresh snapshot of running processes or installed services and compares names without regard to
 * case.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;

namespace Fentato.ZqbSystem.WorkUnit.DataCore.Helper
{
    public class ProcessHelper
    {
        /// <summary>
        /// 查找进程
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public static bool FindProcess(string strName)
        {
            // Process names come without the file extension, so a search for "notepad" matches
            // while "notepad.exe" does not; the loop stops at the first match.
            Process[] processes = Process.GetProcesses();
            strName = strName.ToLower();
            for (int i = 0; i < processes.Length; i++)
            {
                if (processes[i].ProcessName.ToLower() == strName)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 结束进程
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="bKillHeself"></param>
        /// <returns></returns>
        public static bool KillProcess(string strName = "", bool bKillHeself = false)
        {
            // A named process is searched only when bKillHeself is false and the name is
            // non-empty; otherwise, including a call with no arguments, the calling process itself
            // is killed.
            if (!bKillHeself && !string.IsNullOrEmpty(strName))
            {
                Process[] processes = Process.GetProcesses();
                strName = strName.ToLower();
                for (int i = 0; i < processes.Length; i++)
                {
                    if (processes[i].ProcessName.ToLower() == strName)
                    {
                        // Only the first process with a matching name is killed and true returned;
                        // other instances with the same name keep running.
                        processes[i].Kill();
                        return true;
                    }
                }
                return false;
            }
            Process procCurrent = Process.GetCurrentProcess();
            procCurrent.Kill();
            return true;
        }

        /// <summary>
        /// 启动程序路径
        /// </summary>
        /// <param name="sProcPath">attension:fullpath</param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static bool StartProcess(string sProcPath, string args)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(sProcPath);
                // The working directory is set to the executable's own folder, so the started
                // program resolves relative paths from there rather than from this process's
                // folder.
                startInfo.WorkingDirectory = Path.GetDirectoryName(sProcPath);
                if (!string.IsNullOrEmpty(args))
                {
                    startInfo.Arguments = args;
                }
                // True is returned once the start request is made; any exception from Start, such
                // as one for a missing file, reaches the caller.
                Process.Start(startInfo);
                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 查看服务是否在运行
        /// </summary>
        /// <param name="ServiceName"></param>
        /// <returns></returns>
        public static int CheckServerState(string ServiceName)
        {
            ServiceController[] services = ServiceController.GetServices();
            bool isRunning = false;
            bool exists = false;
            for (int i = 0; i < services.Length; i++)
            {
                if (services[i].ServiceName.ToUpper().Equals(ServiceName.ToUpper()))
                {
                    exists = true;
                    ServiceController sc = services[i];
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        isRunning = true;
                        break;
                    }
                }
            }
            // Result codes: 0 when no installed service has the name, 1 when it is running, and 2
            // when it exists in any other status, such as stopped or paused.
            if (exists)
            {
                if (isRunning)
                    return 1;
                else
                    return 2;
            }
            else
                return 0;
        }
    }
}
