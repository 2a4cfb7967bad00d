/*
 * Appends timestamped lines to a log file and creates its folder on demand.
 */
using System;
using System.IO;

namespace Elnonex.AutoPrint.Veltevik.WorkService.DataCore.Helper
{
    /// <summary>
    /// 日志：写入 sDirPath 目录下的 sFileName 文件
    /// </summary>
    public static class Log
    {
        private static readonly object _lock = new object();

        public static void WriteLog(string sDirPath, string sFileName, string sText)
        {
            // A single lock serializes every write in the process, so lines from concurrent
            // callers never interleave.
            lock (_lock)
            {
                Directory.CreateDirectory(sDirPath);
                // Each line is local time to the second, then a space, the text and a newline.
                File.AppendAllText(Path.Combine(sDirPath, sFileName), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + sText + Environment.NewLine);
            }
        }
    }
}
