/*
 * Shows a QR code for the organisation given to the constructor. Load chooses the label text and
 * one of two API endpoints from mIsWX, then posts the org id. It decrypts the returned string and
 * renders it as a 250x250 image. Each left click on the image flips mIsWX and reloads, so the two
 * variants alternate.
 */
using FilePrintApp.Aop;
using FilePrintApp.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elnonex.AutoPrint.Veltevik.Core.VO;

namespace FilePrintApp
{
    /// <summary>
    /// CodeImg.xaml 的交互逻辑
    /// </summary>
    public partial class CodeImg : Window
    {
        public string OrgId { get; set; }
        public CodeImg(string _orgid,string head)
        {
            InitializeComponent();
            lblHead.Content = head;
            OrgId = _orgid;
            PageLoad();
        }

        /// <summary>
        /// Starts true, so the first load uses the first endpoint and label text.
        /// </summary>
        bool mIsWX = true;
        public void PageLoad()
        {
            Load();
        }
        void Load()
        {

            lblWXDD.Content = mIsWX ? "微信扫一扫传送文件" : "钉钉扫一扫传送文件";
            string reqUrl = mIsWX ? "api/Base/GetOrgCWCodeContentString":"api/Base/GetOrgDingDingCWCodeContentString";
            CodeBaseImg codeBaseImg = new CodeBaseImg() { OrgId = OrgId, ImgType = 2 };
            var json = ClientHelp.TryPostAsync(reqUrl, codeBaseImg, "");
            // A null response returns silently, leaving the label already switched but the earlier
            // image in place.
            if (json.Result == null)
            {
                return;
            }
            var result = json.Result.ToObject<ApiResult<string>>();
            if (result != null && result.Code == 0)
            {

                imgCode.Source = QRCodeHelper.GenerateImageSource(result.Data.Decrypt(), 250, 250);
                return;
            }
            // Reached on a non-zero Code or on a result that could not be converted; in the latter
            // case the message text is null.
            MessageBox.Show(result?.Message, "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);

        }
        private void imgCode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mIsWX = !mIsWX;
            Load();
        }
    }
}
