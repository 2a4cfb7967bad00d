/*
 * Settings for reaching object storage: the endpoint, the access key pair, the bucket name and a
 * domain name.
 */
namespace Elnonex.AutoPrint.Veltevik.Core.VO
{
    /// <summary>
    /// Oss对象存储配置
    /// </summary>
    public class OssConfig
    {
        public string EndPortAddress { get; set; }

        public string AccessKeyID { get; set; }

        public string AccessKeyScrect { get; set; }

        public string OssFileBucketName { get; set; }

        public string OssDomainName { get; set; }
    }
}
