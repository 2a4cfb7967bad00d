/*
 * Release announcement holding the version, a description, how to apply it (UpdateType 1 replaces
 * files, 2 runs an installer), a download address and the file list.
 */
using System.Collections.Generic;

namespace Fentato.ZqbSystem.Core.VO
{
    /// <summary>
    /// 软件版本升级消息
    /// </summary>
    public class SoftWareVersionUpdate
    {
        public string Version { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// 升级方式，见 EnumUpdateType
        /// </summary>
        public int UpdateType { get; set; }

        public string DownLoadUrl { get; set; }

        public List<UpdateFiles> Files { get; set; }
    }
}
