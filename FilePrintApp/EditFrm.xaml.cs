/*
 * Settings window for the download folder and the start-with-system option. The constructor shows
 * the current ConfigHelper values, and the folder button picks a directory. The confirm button
 * validates the path and persists both settings to the app config. It also passes the path to
 * Cmd.UpLoad, updates ConfigHelper and applies auto-start through MeAuto.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows;
using FilePrintApp.Aop;
using System.IO;

namespace FilePrintApp
{
    /// <summary>
    /// EditFrm.xaml 的交互逻辑
    /// </summary>
    public partial class EditFrm : Window
    {
        public EditFrm()
        {
            InitializeComponent();

            txtPath.Text = ConfigHelper.DownloadPath;
            chkOpen.IsChecked = ConfigHelper.OpenRun;
        }
        private void btnPath_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.InitialDirectory = txtPath.Text;
            dialog.IsFolderPicker = true;
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // Cancelling the picker leaves the text unchanged.
                txtPath.Text = dialog.FileName;
            }

        }

        private void btnEnter_Click(object sender, RoutedEventArgs e)
        {
            // A path that does not exist is rejected before anything is saved.
            if (!Directory.Exists(txtPath.Text))
            {
                MessageBox.Show("路径错误!", "", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            ConfigHelper.UpdateAppConfig("DownloadPath", txtPath.Text);
            if (!string.IsNullOrEmpty(txtPath.Text))
            {
                string resultstr = Cmd.UpLoad(string.Empty, txtPath.Text);
                if (!string.IsNullOrEmpty(resultstr))
                    MessageBox.Show(resultstr);
            }
            // The nullable bool is stored as text, "True" or "False".
            ConfigHelper.UpdateAppConfig("OpenRun", chkOpen.IsChecked.ToString());
            ConfigHelper.OpenRun = chkOpen.IsChecked.Value;
            // Reread from the config so the in-memory path matches what was just saved.
            ConfigHelper.DownloadPath = ConfigHelper.GetAppConfig("DownloadPath");
            MeAuto.SetMeAutoStart(ConfigHelper.OpenRun);
            MessageBox.Show("参数保存完毕");

        }
    }
}
