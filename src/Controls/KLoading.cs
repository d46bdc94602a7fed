using System;
using System.Windows;
using System.Windows.Controls;

namespace Callator.Huiwu.Controls
{
    /// <summary>
    /// 加载中: runs the action on a pool thread behind a modal "loading" window; returns when it has run.
    /// </summary>
    public static class KLoading
    {
        public static void Show(Action action, string msg = "正在加载...")
        {
            KProcess.RunBehind(new Window
            {
                WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false,
                SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Topmost = true, Content = new TextBlock { Text = msg, Margin = new Thickness(30, 20, 30, 20) }
            }, action);
        }
    }
}
