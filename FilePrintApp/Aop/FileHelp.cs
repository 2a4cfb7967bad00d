/*
 * Builds rows for a local file list from a folder's top-level files, with sizes shown as
 * B/KB/MB/GB text and the extension split out. The upload user fields are left unset here.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FilePrintApp.Aop
{
    /// <summary>
    /// 本地文件列表的一行
    /// </summary>
    public class FileInfos
    {
        public string FileName { get; set; }

        public string FilePath { get; set; }

        public string FileExt { get; set; }

        /// <summary>
        /// Display text from GetFileSize, not a byte count.
        /// </summary>
        public string FileSize { get; set; }

        public DateTime LastTime { get; set; }

        public string UpLoadUserName { get; set; }

        public string UpLoadUserPhone { get; set; }
    }

    /// <summary>
    /// 本地文件信息
    /// </summary>
    public class FileHelp
    {
        /// <summary>
        /// 列出文件夹下的文件（不含子文件夹）
        /// </summary>
        public static List<FileInfos> GetFileList(string sDirPath)
        {
            List<FileInfos> list = new List<FileInfos>();
            // Only the top level is listed; a folder that does not exist throws
            // DirectoryNotFoundException.
            foreach (FileInfo file in new DirectoryInfo(sDirPath).GetFiles())
            {
                list.Add(new FileInfos
                {
                    FileName = file.Name,
                    FilePath = file.FullName,
                    FileExt = GetFileExt(file.Name),
                    FileSize = GetFileSize(file.Length),
                    LastTime = file.LastWriteTime
                });
            }
            return list;
        }

        /// <summary>
        /// 字节数按1024进位显示，如 1000 为 "1000B"，3145728 为 "3.00MB"
        /// </summary>
        public static string GetFileSize(long nSize)
        {
            if (nSize < 1024)
            {
                return nSize + "B";
            }
            if (nSize < 1024 * 1024)
            {
                // KB is rounded to a whole number: 1536 gives "2KB", and 1048575 gives "1024KB"
                // because it is still below the MB bound.
                return (nSize / 1024.0).ToString("f0") + "KB";
            }
            // 1073741824 still fits in int, so the bound does not overflow; 1048576 gives
            // "1.00MB".
            if (nSize < 1024 * 1024 * 1024)
            {
                return (nSize / 1024.0 / 1024).ToString("f2") + "MB";
            }
            return (nSize / 1024.0 / 1024 / 1024).ToString("f2") + "GB";
        }

        /// <summary>
        /// 扩展名（含点），如 ".pdf"
        /// </summary>
        public static string GetFileExt(string sFileName)
        {
            // Returns an empty string when there is no extension, and the last dot decides:
            // "a.tar.gz" gives ".gz".
            return Path.GetExtension(sFileName);
        }
    }
}
