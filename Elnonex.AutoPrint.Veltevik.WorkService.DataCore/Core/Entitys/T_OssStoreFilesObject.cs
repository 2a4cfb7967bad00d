/*
 * Record of one file an organization put in object storage; RunClass reads a list of these back
 * from data.xml when the app starts.
 */
using System;

namespace Elnonex.AutoPrint.Veltevik.Core.Entitys
{
    /// <summary>
    /// 机构上传到Oss存储的文件记录
    /// </summary>
    public class T_OssStoreFilesObject
    {
        public string Id { get; set; }

        public string OrgInfoId { get; set; }

        public string FileName { get; set; }

        public string OssFileObjectKey { get; set; }

        public DateTime UploadTime { get; set; }

        public int ReadTimes { get; set; }

        public long FileSize { get; set; }

        public string UpLoadUserName { get; set; }

        public string UpLoadUserPhone { get; set; }
    }
}
