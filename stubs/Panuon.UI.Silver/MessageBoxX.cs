// Stand-in for Panuon.UI.Silver's MessageBoxX and its enums (not served by NuGet here): hands on to WPF's MessageBox.
using System.Windows;
using Panuon.UI.Silver.Core;

namespace Panuon.UI.Silver
{
    public enum MessageBoxStyle
    {
        Default
    }

    public enum MessageBoxIcon
    {
        None,
        Success
    }

    public static class MessageBoxX
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, Window owner, MessageBoxButton button, MessageBoxXConfigurations configurations)
        {
            var icon = configurations.MessageBoxIcon == MessageBoxIcon.Success ? MessageBoxImage.Information : MessageBoxImage.None;
            return owner == null
                ? MessageBox.Show(messageBoxText, caption, button, icon)
                : MessageBox.Show(owner, messageBoxText, caption, button, icon);
        }
    }
}
