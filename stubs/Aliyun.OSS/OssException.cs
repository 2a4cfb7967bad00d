// Stand-in for the Aliyun OSS SDK's exception (Aliyun.OSS.Common.OssException): raised when the object store refuses a call.
using System;

namespace Aliyun.OSS.Common
{
    public class OssException : Exception
    {
        public OssException(string message) : base(message)
        {
        }
    }
}
