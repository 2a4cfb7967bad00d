// Stand-in for Panuon.UI.Silver's WindowX (not served by NuGet here): a plain WPF window.
using System.Windows;

namespace Panuon.UI.Silver
{
    public class WindowX : Window
    {
    }
}
