using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Callator.Huiwu.Controls
{
    /// <summary>
    /// 进度窗口: runs the work on a pool thread behind a modal progress window; the work reports
    /// through Change. Start returns when the work has run.
    /// </summary>
    public class KProcess : Window
    {
        private readonly ProgressBar _bar = new ProgressBar { Width = 320, Height = 16, Maximum = 100 };
        private readonly TextBlock _note = new TextBlock { Margin = new Thickness(0, 0, 0, 8) };

        private KProcess(string msg)
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            _note.Text = msg;
            var panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(_note);
            panel.Children.Add(_bar);
            Content = panel;
        }

        /// <summary>
        /// 进度变化 (0-100); a null note keeps the last one
        /// </summary>
        public void Change(int value, string note = null)
        {
            Dispatcher.Invoke(() =>
            {
                _bar.Value = value;
                if (note != null) _note.Text = note;
            });
        }

        public static void Start(Action<KProcess> work, string msg)
        {
            var win = new KProcess(msg);
            RunBehind(win, () => work(win));
        }

        /// <summary>
        /// Shows win modally, runs work on a pool thread once it is drawn, closes win and rethrows work's error.
        /// </summary>
        internal static void RunBehind(Window win, Action work)
        {
            Exception error = null;
            win.ContentRendered += (s, e) => Task.Run(() =>
            {
                try { work(); }
                catch (Exception ex) { error = ex; }
                win.Dispatcher.Invoke(win.Close);
            });
            win.ShowDialog();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
