// Stand-in for the Windows API Code Pack's file dialog (Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog),
// which NuGet does not serve here. Only the members that the project calls; the dialog is handed on to
// WPF's own folder dialog, Microsoft.Win32.OpenFolderDialog.
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok = 1,
        Cancel = 2
    }

    public class CommonOpenFileDialog
    {
        public string InitialDirectory { get; set; }

        public bool IsFolderPicker { get; set; }

        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            var folderDialog = new OpenFolderDialog { InitialDirectory = InitialDirectory };
            if (folderDialog.ShowDialog() == true)
            {
                FileName = folderDialog.FolderName;
                return CommonFileDialogResult.Ok;
            }
            return CommonFileDialogResult.Cancel;
        }
    }
}
