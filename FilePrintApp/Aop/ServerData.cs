/*
 * Fetches an organization's WeChat or DingTalk QR content from the server and decrypts it with
 * AESHelper.
 */
using FilePrintApp.Model;
using Elnonex.AutoPrint.Veltevik.Core.VO;

namespace FilePrintApp.Aop
{
    /// <summary>
    /// 服务端数据：机构的微信、钉钉二维码内容（已解密）
    /// </summary>
    public class ServerData
    {
        public static string WXQRStr(string sOrgID)
        {
            return GetQRStr("api/Base/GetOrgCWCodeContentString", sOrgID);
        }

        public static string DDQRStr(string sOrgID)
        {
            return GetQRStr("api/Base/GetOrgDingDingCWCodeContentString", sOrgID);
        }

        /// <summary>
        /// 同 QrCodeFrm.InitQr 的取法；失败时为空文本
        /// </summary>
        private static string GetQRStr(string sUrl, string sOrgID)
        {
            CodeBaseImg parm = new CodeBaseImg() { OrgId = sOrgID, ImgType = 2 };
            // .Result blocks the calling thread until the POST completes.
            var result = JsonHelper.ToObject<ApiResult<string>>(ClientHelp.TryPostAsync(sUrl, parm).Result);
            // A null result (a reply that is not JSON) or a nonzero Code gives empty text; Data
            // that is not Base64 throws in Decrypt.
            if (result != null && result.Code == 0)
            {
                return AESHelper.Decrypt(result.Data);
            }
            return string.Empty;
        }
    }
}
