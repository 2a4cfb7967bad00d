/*
 * Shows a small draggable window with two QR codes, built from ConfigHelper.WXQr and
 * ConfigHelper.DDQr, under a CurrentUser's organisation name and service phone. GetInstance keeps
 * one shared window and re-runs Init when a different user is passed in. Clicking imgZD folds the
 * window or opens it out. One menu item hides the window, another opens ConfigHelper.HelperLink,
 * and a third draws both codes and the label texts onto a background image, saves that image and
 * sets it as the desktop wallpaper.
 */
using FilePrintApp.Aop;
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Elnonex.AutoPrint.Veltevik.Core;

namespace FilePrintApp
{
    /// <summary>
    /// TopQrWindows.xaml 的交互逻辑
    /// </summary>
    public partial class TopQrWindows : Window
    {
        /// <summary>
        /// Source for imgTop while the window is opened out; X is the one used while it is folded.
        /// </summary>
        private BitmapImage S = new BitmapImage(new Uri("/Resources/箭头下.png", UriKind.Relative));
        private BitmapImage X = new BitmapImage(new Uri("/Resources/箭头上.png", UriKind.Relative));
        private static TopQrWindows staticInstance;
        private CurrentUser mUser;
        private bool isZD = false;

        private System.Drawing.Font drawFont = new System.Drawing.Font("Arial", 24, System.Drawing.FontStyle.Bold);
        private System.Drawing.SolidBrush drawBrush = new System.Drawing.SolidBrush(System.Drawing.Color.White);
        public TopQrWindows()
        {
            InitializeComponent();
        }
        public TopQrWindows(CurrentUser user) : this()
        {
            Init(user);
        }

        /// <summary>
        /// Runs from the constructor and again from GetInstance when the user changes, so it
        /// overwrites the labels and images it sets rather than adding to them.
        /// </summary>
        private void Init(CurrentUser user)
        {
            mUser = user;
            this.lblHead.Content = string.Format("{0}二维码", user.OrgInfoName);
            this.lblPh.Content = string.Format("客服电话:{0}", user.Phone);
            this.lblHead.Content = user.OrgInfoName;
            // Renders the code as a 300 by 300 GDI+ bitmap, turns it into an HBITMAP and wraps
            // that as a WPF BitmapSource for the Image control.
            this.imgWX.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(QRCodeHelper.GenerateBitmapWithLogo(ConfigHelper.WXQr, 300, 300, Properties.Resources.Logo).GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            this.imgDD.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(QRCodeHelper.GenerateBitmapWithLogo(ConfigHelper.DDQr, 300, 300, Properties.Resources.Logo).GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>
        /// Later calls return the existing window; a different user, as after switching user,
        /// fills it again with that user's organisation and codes.
        /// </summary>
        public static TopQrWindows GetInstance(CurrentUser user)
        {
            if (staticInstance == null)
            {
                staticInstance = new TopQrWindows(user);
            }
            else if (staticInstance.mUser != user)
            {
                staticInstance.Init(user);
            }
            return staticInstance;
        }

        private void Window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void menEditPwd_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void menSwitchUser_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("explorer.exe", ConfigHelper.HelperLink);
        }

        private void imgZD_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each click flips the state: starting from false, the first click gives height 300
            // and image S, and the next gives height 35 and image X.
            this.isZD = !this.isZD;
            this.Height = isZD ? 300 : 35;
            this.imgTop.Source = isZD ? S : X;
        }

        private void menInfo_Click(object sender, RoutedEventArgs e)
        {
            CombineImage();
        }

        private void CombineImage()
        {
            System.Drawing.Image bgImage = Properties.Resources.bg;
            System.Drawing.Image wxImage = QRCodeHelper.GenerateBitmapWithLogo(ConfigHelper.WXQr, 300, 300, Properties.Resources.WX);
            System.Drawing.Image ddImage = QRCodeHelper.GenerateBitmapWithLogo(ConfigHelper.DDQr, 300, 300, Properties.Resources.DD);
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bgImage);
            graphics.DrawImage(bgImage, 0, 0, bgImage.Width, bgImage.Height);
            // Positions are offsets from the bottom-right corner: on a 1920 by 1080 background the
            // WX code lands at x 1590, y 630 and the DD code at x 1260, y 630, each 300 square,
            // with 30 pixels between them.
            graphics.DrawImage(wxImage, bgImage.Width - 320-10, bgImage.Height - 450, 300, 300);
            graphics.DrawImage(ddImage, bgImage.Width - 650-10, bgImage.Height - 450, 300, 300);
            // The heading sits 60 pixels above the codes and the phone 20 pixels below them, both
            // lined up with the DD code's left edge; in the 1920 by 1080 case that is y 570 and y
            // 950.
            graphics.DrawString(this.lblHead.Content.ToString(), drawFont, drawBrush, bgImage.Width - 650-10, bgImage.Height - 510);
            graphics.DrawString(this.lblPh.Content.ToString(), drawFont, drawBrush, bgImage.Width - 650-10, bgImage.Height - 130);
            // Drawing is finished and the code images are released before saving; bgImage is
            // disposed only after Save, which still needs it.
            graphics.Dispose();
            wxImage.Dispose();
            ddImage.Dispose();
            GC.Collect();
            bgImage.Save(System.IO.Path.Combine(ConfigHelper.DownLoadImage, "Desktop.jpeg"));
            bgImage.Dispose();
            Win32Helper.SetWallPaper(ConfigHelper.DesktopImage, Win32Helper.Style.Fill);
        }
    }
}
