/*
 * Shows two QR codes for an organisation and lets the user save or reuse the window's picture.
 * Either constructor sets the header labels and OrgId, then calls Load. Load asks the server once
 * per code for encrypted content, decrypts it and draws a 300×300 code with the logo into imgWX or
 * imgDD. The save handler renders grdMax to a JPEG at ConfigHelper.DesktopImage and opens
 * ConfigHelper.DownLoadImage in Explorer. The other menu handler passes that same file path to
 * Win32Helper.
 */
using FilePrintApp.Aop;
using FilePrintApp.Model;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Elnonex.AutoPrint.Veltevik.Core.VO;
using Elnonex.AutoPrint.Veltevik.Core;
using Application = System.Windows.Application;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;

namespace FilePrintApp
{
    /// <summary>
    /// QrCodeFrm.xaml 的交互逻辑
    /// </summary>
    public partial class QrCodeFrm : Window
    {
        private string OrgId { get; set; }
        public QrCodeFrm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public QrCodeFrm(string _orgid,string head):this()
        {
            // this() has already run InitializeComponent, so the labels exist; OrgId must be set
            // before Load posts it.
            lblHeadWX.Content = head;
            lblHeadDD.Content= head;
            OrgId = _orgid;
            Load();
        }

        public QrCodeFrm(CurrentUser user) : this()
        {
            lblHeadWX.Content = user.OrgInfoName;
            lblHeadDD.Content = user.OrgInfoName;
            OrgId = user.OrgInfoId;
            lblPh.Content = string.Format("客服电话:{0}",user.Phone);
            lblPh1.Content = lblPh.Content;
            Load();
        }

        private void Load()
        {
            //获取微信二维码内容
            InitQr();

            //获取钉钉二维码内容
            InitQr(false);
        }

        private void InitQr(bool isWX=true)
        {
            string url = isWX ? "api/Base/GetOrgCWCodeContentString" : "api/Base/GetOrgDingDingCWCodeContentString";
            CodeBaseImg parm = new CodeBaseImg() { OrgId = OrgId,ImgType=2};
            // Both requests send the same body, with ImgType 2, and differ only by URL; .Result
            // blocks the UI thread, and a null reply returns without any message.
            var res = ClientHelp.TryPostAsync(url, parm);
            if (res.Result == null) return;
            var result = JsonHelper.ToObject<ApiResult<string>>(res.Result);
            if (result != null && result.Code == 0)
            {
                if (isWX)
                {
                    var wxQR = QRCodeHelper.GenerateBitmapWithLogo(AESHelper.Decrypt(result.Data), 300, 300, Properties.Resources.Logo);
                    // GetHbitmap gives a GDI bitmap, which CreateBitmapSourceFromHBitmap turns
                    // into a WPF image source for the Image control.
                    imgWX.Source = Imaging.CreateBitmapSourceFromHBitmap(wxQR.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                else
                {
                    var qr = QRCodeHelper.GenerateBitmapWithLogo(AESHelper.Decrypt(result.Data), 300, 300, Properties.Resources.Logo);
                    imgDD.Source = Imaging.CreateBitmapSourceFromHBitmap(qr.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
            }
            else
            {
                // Reached when the JSON parse returns null as well as on a non-zero code; a null
                // result shows an empty message.
                MessageBox.Show(result?.Message, "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void MiSaveImg_Click(object sender, RoutedEventArgs e)
        {
            SaveImg();
            Process.Start("explorer.exe", ConfigHelper.DownLoadImage);
        }

        private void SaveImg()
        {
            // Renders grdMax at 96 DPI, where one device-independent unit is one pixel, so the
            // picture matches its layout size; the int cast drops fractions, so 300.6 becomes 300.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)grdMax.ActualWidth, (int)grdMax.ActualHeight,
                              96d, 96d, System.Windows.Media.PixelFormats.Default);
            rtb.Render(grdMax);
            PngBitmapEncoder png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(rtb));

            using var stream = new MemoryStream();
            png.Save(stream);
            // The PNG is rewound and reloaded through System.Drawing so that it can be written out
            // in JPEG format.
            stream.Position = 0;
            using System.Drawing.Image img = System.Drawing.Image.FromStream(stream);

            if (!Directory.Exists(ConfigHelper.DownLoadImage))
            {
                Directory.CreateDirectory(ConfigHelper.DownLoadImage);
            }
            img.Save(ConfigHelper.DesktopImage, ImageFormat.Jpeg);
        }


        private void MiTop_Click(object sender, RoutedEventArgs e)
        {
            // Passes the JPEG path written by SaveImg; this handler does not save first, so the
            // file must come from an earlier save.
            Win32Helper.SystemParametersInfo(20, 1, ConfigHelper.DesktopImage, 3);
        }
    }
}
