/*
 * Shows an exception message, logs it as an error, and closes itself after a short countdown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Logging;
using System.Windows.Threading;
namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// ExceptionDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ExceptionDialog : KDialog
    {
        DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(0.1) }; //生成定时器
        /// <summary>
        /// 18 ticks of 0.1 s each means the dialog closes about 1.8 seconds after it loads.
        /// </summary>
        private int count = 18;
        readonly ILogger _logger = LogManager.Logger<App>();
        public ExceptionDialog(string message)
        {
            InitializeComponent();
            txtInfo.Text = message;
            // The timer starts only when the window has loaded, so the countdown runs from when it
            // is shown.
            this.Loaded += ExceptionDialog_Loaded;
            timer.Tick += (sender, e) => {
                count--;
                if (count <= 0)
                {
                    timer.Stop();
                    this.Close();
                }
            };
            // Logging happens in the constructor, so every created dialog logs, even one that is
            // never shown.
            _logger.Error("异常信息："+message);
        }

        private void ExceptionDialog_Loaded(object sender, RoutedEventArgs e)
        {
            timer.Start();
        }
    }
}
