using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels;
using Callator.Huiwu.Views;

namespace Callator.Huiwu.Commands
{
    /// <summary>
    /// 系统命令: page navigation in the main window's PageContext frame, window switching, restart.
    /// </summary>
    public static class SystemCommands
    {
        /// <summary>
        /// 关闭窗口 (KWindow handles it by closing itself)
        /// </summary>
        public static RoutedCommand CloseWindowCommand { get; } = new RoutedCommand("CloseWindow", typeof(SystemCommands));

        /// <summary>
        /// 加载页面: parameter is a page URL, a bare "X.xaml" (under Views/Pages/) or a path
        /// from the project root ("Views/Pages/PageDesign.xaml", "Face/Views/SignInFace.xaml").
        /// </summary>
        public static ICommand LoadPageCommand { get; } = new RelayCommand<string>(url =>
            Main?.PageContext.Navigate(new Uri("pack://application:,,,/Callator.Huiwu;component/" +
                (url.Contains("/") ? url.TrimStart('/') : "Views/Pages/" + url))), url => !string.IsNullOrWhiteSpace(url));

        /// <summary>
        /// 复制文本到剪贴板
        /// </summary>
        public static ICommand CopyCommand { get; } = new RelayCommand<string>(text => Clipboard.SetText(text), text => !string.IsNullOrEmpty(text));

        private static MainView Main => Application.Current?.Windows.OfType<MainView>().FirstOrDefault();

        /// <summary>
        /// 页面跳转 by URL (as LoadPageCommand); menuId &gt; 0 selects that menu first
        /// </summary>
        public static void JumpPage(string uri, int menuId = 0)
        {
            SelectMenu(menuId);
            LoadPageCommand.ExecuteCommand(uri);
        }

        /// <summary>
        /// 页面跳转 to a page instance; menuId &gt; 0 selects that menu first
        /// </summary>
        public static void JumpPage(KPage page, int menuId = 0)
        {
            SelectMenu(menuId);
            Main?.PageContext.Navigate(page);
        }

        private static void SelectMenu(int menuId)
        {
            if (menuId > 0) (Main?.DataContext as VMain)?.SelectMenu(menuId);
        }

        /// <summary>
        /// 刷新当前页面
        /// </summary>
        public static void Refresh()
        {
            Main?.PageContext.Refresh();
        }

        /// <summary>
        /// 打开窗口: shows it as the main window and closes the previous main window
        /// </summary>
        public static void OpenWindow(Window window)
        {
            var old = Application.Current.MainWindow;
            Application.Current.MainWindow = window;
            window.Show();
            if (old != null && old != window) old.Close();
        }

        /// <summary>
        /// 重启程序: starts the exe again (back on the login window) and shuts this process down
        /// </summary>
        public static void RestartApp()
        {
            Process.Start(System.Reflection.Assembly.GetEntryAssembly().Location);
            Application.Current.Shutdown();
        }
    }
}
