/*
 * Shows a progress window for a software update and reflects the update's messages in it. The
 * constructor wires the progress handler and then runs Init, which reads command-line arguments
 * and appsettings.json, registers OnMessageProccess with SoftWareVersionUpdateLogic and
 * initialises it. When the window loads, the update procedure starts on a separate thread. Each
 * message it reports passes through OnMessageProccess, which logs it when IsDebug is set, and then
 * through ProgessHandler to UpgradeProgressProc, which updates the label and bar via the
 * Dispatcher.
 */
using Microsoft.Extensions.Configuration;
using Panuon.UI.Silver;
using System;
using System.Threading;
using System.Windows;
using Fentato.ZqbSystem.WorkUnit.DataCore;
using Fentato.ZqbSystem.WorkUnit.DataCore.Helper;

namespace SoftWareUpdatorWPF
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : WindowX
    {
        /// <summary>
        /// Set from the Logging:IsDebug setting in Init; it decides whether OnMessageProccess
        /// writes log files and is passed on to the update logic's Init.
        /// </summary>
        public bool IsDebug { get; set; } 
        public MainWindow()
        {
            InitializeComponent();
            // Must be wired before Init, because OnMessageProccess invokes ProgessHandler without
            // a null check once the update logic starts sending messages.
            ProgessHandler += this.UpgradeProgressProc;
            Init();
        }

        public delegate void ProgressDelegate(int value,int MaxValue,uint uSubRet,uint uRet,string sMessage);
        /// <summary>
        /// Holds UpgradeProgressProc, so OnMessageProccess can forward messages without calling the
        /// window method directly.
        /// </summary>
        private ProgressDelegate ProgessHandler;

        /// <summary>
        /// 进度负方法
        /// </summary>
        /// <param name="value">当前执行步骤</param>
        /// <param name="MaxValue">总步骤</param>
        /// <param name="uSubRet">日期版本号</param>
        /// <param name="uRet">1表示开始更新，2表示正在执行，3表示执行完成，255表示执行失败</param>
        /// <param name="sMessage">消息体</param>
        public void UpgradeProgressProc(int value, int MaxValue, uint uSubRet, uint uRet, string sMessage)
        {
            switch (uRet)
            {
                case (uint)SoftProccessStateType.SOFT_UPDATE_MESSAGE_BEGIN:
                    {
                        // Every control update goes through BeginInvoke, so this handler works
                        // whatever thread reports progress; the control change is queued rather
                        // than awaited.
                        base.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            _ProgressMsg.Content = sMessage;
                        }));
                        break;
                    }
                case (uint)SoftProccessStateType.SOFT_UPDATE_MESSAGE_ONGOING:
                    {
                        double fRate = 0;
                        // A MaxValue of zero leaves the bar untouched instead of dividing by zero.
                        // For example, value 3 and MaxValue 8 give 300 / 8 = 37.5, which is kept
                        // at one decimal; any result above 100 is capped at 100.
                        if (MaxValue > 0)
                        {
                            fRate = Math.Round(((double)(value * 100) / (double)MaxValue), 1) > 100 ? 100 : Math.Round(((double)(value * 100) / (double)MaxValue), 1);
                            base.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                _ProgressBar.Value = fRate;
                            }));
                        }

                        //只处理 value = 0 的过程消息
                        if (value == 0)
                        {
                            base.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                _ProgressMsg.Content = sMessage;
                            }));
                        }
                        break;
                    }
                case (uint)SoftProccessStateType.SOFT_UPDATE_MESSAGE_COMPELETE:
                    {
                        base.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // The window is hidden before the dialog, so only the dialog remains
                            // visible while the user decides whether to restart.
                            this.Hide();
                            if (MessageBoxX.Show(sMessage + "是否重启程序？" + "更新内容："+ SoftWareVersionUpdateLogic.GetInstance().Description,"更新成功", Application.Current.MainWindow, System.Windows.MessageBoxButton.YesNo, new Panuon.UI.Silver.Core.MessageBoxXConfigurations
                            {
                                MessageBoxStyle = MessageBoxStyle.Default,
                                MessageBoxIcon = MessageBoxIcon.Success,
                                ButtonBrush = Extension.ToColor("#75CD43").ToBrush()
                            }) == System.Windows.MessageBoxResult.Yes)
                            {
                                //运行程序更新后的程序
                                SoftWareVersionUpdateLogic.GetInstance().RunProgram();
                            }
                            // The process exits whichever button was chosen; RunProgram is called
                            // only on Yes.
                            System.Environment.Exit(0);
                        }));
                        break;
                    }
                case (uint)SoftProccessStateType.SOFT_UPDATE_MESSAGE_ERROR:
                    {
                        base.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            _ProgressMsg.Content = sMessage;
                        }));
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // This blocks the calling thread for one second, here the UI thread during
            // construction, before any arguments or settings are read.
            Thread.Sleep(1000);
            string[] args = Environment.GetCommandLineArgs();
            // This stays null when only the executable path is present. Otherwise it holds every
            // argument after args[0].
            string[] sArgs = null;
            if (args.Length >= 2)
            {
                sArgs = new string[args.Length - 1];
                for (int i = 1; i < args.Length; ++i)
                {
                    sArgs[i - 1] = args[i];
                }
            }

            try
            {
                string sLog = string.Empty;

                // The file is not marked optional, so a missing appsettings.json makes Build
                // throw; the catch below then shows the error in the label.
                var builder = new ConfigurationBuilder().SetBasePath(System.IO.Directory.GetCurrentDirectory())
.AddJsonFile("appsettings.json");
                var config = builder.Build();

                string IsDebugFromPZ = config.GetSection("Logging").GetSection("IsDebug").Value;
                // A missing setting converts to false. A value that is not a boolean string throws
                // FormatException, which the catch handles.
                IsDebug = Convert.ToBoolean(IsDebugFromPZ);
                string sBaseUrlFromPZ = config.GetSection("ConnectionStrings").GetSection("BaseApiURI").Value;

                // The message handler is registered before Init runs, so it is already in place
                // when initialisation starts.
                SoftWareVersionUpdateLogic.GetInstance().RegisterMessageProccessEvents(OnMessageProccess, null);
                if (!SoftWareVersionUpdateLogic.GetInstance().Init(sArgs, sBaseUrlFromPZ, IsDebug, ref sLog))
                {
                    // Failure text from Init comes back through the ref sLog parameter.
                    _ProgressMsg.Content = "更新程序初始化失败：" + sLog;
                }
            }
            catch (System.Exception ex)
            {
                _ProgressMsg.Content = "更新程序执行错误E：" + ex.Message + ex.StackTrace;
            }
        }

        #region 升级更新消息处理
        /// <summary>
        /// 升级更新消息处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMessageProccess(object? sender, SoftUpdateMessageProccessEvents e)
        {
            // The log folder is "logs" under the application's base directory, with one file per
            // day named from the current date.
            string sPath = AppContext.BaseDirectory;
            switch (e.GetMsgType())
            {
                case (uint)SoftProccessStateType.SOFT_UPDATE_MESSAGE_BEGIN:
                    if(IsDebug)Log.WriteLog(sPath + "\\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "SoftIssueMessage----TotalSteps:" + e.GetMsgObject().ToString());
                    // For the begin message, the message object is the total step count, which is
                    // only shown in the text; the bar's value and maximum are passed as zero.
                    this.ProgessHandler.Invoke(0,0,0, (uint)SoftProccessStateType.SOFT_UPDATE_MESSAGE_BEGIN, "开始更新升级文件，总共：" + e.GetMsgObject().ToString() + "步。");
                    break;
                case (uint)SoftProccessStateType.SOFT_UPDATE_MESSAGE_ONGOING:
                    {
                        // The ongoing message must carry a StepItem; any other object makes this
                        // cast throw.
                        var item = (SoftUpdateMessageProccessEvents.StepItem)e.GetMsgObject();
                        if (item.Step == 0)
                        {
                            if (IsDebug) Log.WriteLog(sPath + "\\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "SoftIssueMessage----OnGoing:" + item.Message);
                        }
                        // Step and Total pass through unchanged, so UpgradeProgressProc computes
                        // the bar percentage from them.
                        this.ProgessHandler.Invoke(item.Step,item.Total, e.GetSubType(), e.GetMsgType(), item.Message);
                        break;
                    }
                case (uint)SoftProccessStateType.SOFT_UPDATE_MESSAGE_COMPELETE:
                    if (IsDebug) Log.WriteLog(sPath + "\\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "SoftIssueMessage----Compelete:" + e.GetMsgObject().ToString());
                    // The completion text becomes the first part of the restart dialog message.
                    this.ProgessHandler.Invoke(0,0, 0, (uint)SoftProccessStateType.SOFT_UPDATE_MESSAGE_COMPELETE, e.GetMsgObject().ToString());
                    break;
                case (uint)SoftProccessStateType.SOFT_UPDATE_MESSAGE_ERROR:
                    if (IsDebug) Log.WriteLog(sPath + "\\logs", "log" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", "SoftIssueMessage----Error:" + e.GetMsgObject().ToString());
                    this.ProgessHandler.Invoke(0, 0, 0, (uint)SoftProccessStateType.SOFT_UPDATE_MESSAGE_ERROR, e.GetMsgObject().ToString());
                    // No default branch exists here, so other message types are neither logged nor
                    // forwarded.
                    break;
            }
        }
        #endregion

        #region 进度窗体'加载时触发执行
        /// <summary>
        /// 进度窗体'加载时触发执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The update runs on its own thread so the window can keep handling input and the
            // queued Dispatcher updates. Starting it only after Loaded means the label and
            // progress bar already exist when updates arrive.
            Thread t1 = new Thread(SoftWareVersionUpdateLogic.GetInstance().ThreadUpdateProc);
            t1.Start();
        }
        #endregion

    }
}
