/*
 * One file of a release: its name, size, object-storage key and the URI to fetch it from.
 */
namespace Fentato.ZqbSystem.Core.VO
{
    /// <summary>
    /// 升级文件
    /// </summary>
    public class UpdateFiles
    {
        public string FileName { get; set; }

        public long FileSize { get; set; }

        public string OssKeyName { get; set; }

        public string OssFileURI { get; set; }
    }
}
