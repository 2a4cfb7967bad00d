/*
 * Code-behind for a wait indicator defined in XAML; it only loads that markup.
 */
using System.Windows.Controls;

namespace FilePrintApp
{
    /// <summary>
    /// LoadingWait.xaml 的交互逻辑：等待提示
    /// </summary>
    public partial class LoadingWait : UserControl
    {
        public LoadingWait()
        {
            InitializeComponent();
        }
    }
}
