/*
 * Window that starts its public BackgroundWorker once loaded and closes itself when the work
 * completes. No DoWork handler is attached here, so the work comes from whoever holds
 * mBackgroundWorker.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace FilePrintApp
{
    /// <summary>
    /// LoadingFrm.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingFrm : Window
    {
        public BackgroundWorker mBackgroundWorker;
        public LoadingFrm()
        {
            InitializeComponent();
            mBackgroundWorker = new BackgroundWorker();
            mBackgroundWorker.RunWorkerCompleted += MBackgroundWorker_RunWorkerCompleted;
        }

        private void MBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The IsBusy check avoids the exception RunWorkerAsync throws when the worker is
            // already running.
            if (!mBackgroundWorker.IsBusy)
            {
                mBackgroundWorker.RunWorkerAsync();
            }

        }
    }
}
