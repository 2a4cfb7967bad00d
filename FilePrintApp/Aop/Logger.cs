/*
 * Adds level tags to Log and writes one file per day, named yyyyMMdd.log, in a logs folder beside
 * the program.
 */
using System;
using Elnonex.AutoPrint.Veltevik.WorkService.DataCore.Helper;

namespace LogTools
{
    /// <summary>
    /// 日志：写入程序目录下 logs 文件夹，每天一个文件
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// BaseDirectory normally ends in a separator, so this path holds a double backslash, which
        /// Windows path handling accepts.
        /// </summary>
        private static readonly string mLogPath = AppContext.BaseDirectory + "\\logs";

        public static void Info(string sText)
        {
            // The date is read on each call, so lines written after midnight go to the next day's
            // file.
            Log.WriteLog(mLogPath, DateTime.Now.ToString("yyyyMMdd") + ".log", "[Info] " + sText);
        }

        public static void Error(string sText)
        {
            Log.WriteLog(mLogPath, DateTime.Now.ToString("yyyyMMdd") + ".log", "[Error] " + sText);
        }

        /// <summary>
        /// 调用方常传入 InnerException，为空时不写
        /// </summary>
        public static void Error(Exception ex)
        {
            if (ex != null)
            {
                Error(ex.ToString());
            }
        }
    }
}
