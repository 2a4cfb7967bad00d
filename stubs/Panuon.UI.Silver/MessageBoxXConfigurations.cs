// Stand-in for Panuon.UI.Silver.Core.MessageBoxXConfigurations (not served by NuGet here): the settings MessageBoxX takes.
using System.Windows.Media;
using Panuon.UI.Silver;

namespace Panuon.UI.Silver.Core
{
    public class MessageBoxXConfigurations
    {
        public MessageBoxStyle MessageBoxStyle { get; set; }

        public MessageBoxIcon MessageBoxIcon { get; set; }

        public Brush ButtonBrush { get; set; }
    }
}
