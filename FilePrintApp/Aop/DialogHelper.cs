/*
 * Shows a window modally and returns its DialogResult, which ResetPwd sets to true on success.
 */
using System.Windows;

namespace FilePrintApp.Aop
{
    /// <summary>
    /// 模态窗口
    /// </summary>
    public class DialogHelper
    {
        public static bool? ShowDialog(Window window)
        {
            return window.ShowDialog();
        }
    }
}
