/*
 * Copies a directory tree recursively and overwrites files of the same name at the destination.
 */
using System.IO;

namespace Fentato.ZqbSystem.WorkUnit.DataCore.Helper
{
    /// <summary>
    /// 文件操作
    /// </summary>
    public static class FileOptHelper
    {
        /// <summary>
        /// 复制目录下的文件与子目录，覆盖已有文件
        /// </summary>
        public static void CopyDirectory(string sSourceDir, string sDestDir)
        {
            // CreateDirectory does nothing if the folder already exists, so copying into an
            // existing tree merges into it and keeps files found only at the destination.
            Directory.CreateDirectory(sDestDir);
            foreach (string sFile in Directory.GetFiles(sSourceDir))
            {
                File.Copy(sFile, Path.Combine(sDestDir, Path.GetFileName(sFile)), true);
            }
            foreach (string sDir in Directory.GetDirectories(sSourceDir))
            {
                // Each subfolder recurses into a destination folder of the same name.
                CopyDirectory(sDir, Path.Combine(sDestDir, Path.GetFileName(sDir)));
            }
        }
    }
}
