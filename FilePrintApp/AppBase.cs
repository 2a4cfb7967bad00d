/*
 * Holds one settable CurrentUser property and nothing else.
 */
using FilePrintApp.Aop;
using System.Windows;
using Elnonex.AutoPrint.Veltevik.Core;
using Elnonex.AutoPrint.Veltevik.Core.Entitys;
using System.Net.Http;
using System.Timers;
using System.Net.Http.Headers;
using Elnonex.AutoPrint.Veltevik.Core.VO;

namespace FilePrintApp
{
    public class AppBase
    {
        
        public CurrentUser User { get; set; }
        
    }
}
