using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Callator.Huiwu.Controls
{
    /// <summary>
    /// 弹出框基类. Open dialogs form a stack; CloseDialog closes the top one.
    /// </summary>
    public class KDialog : KWindow
    {
        private static readonly List<KDialog> OpenDialogs = new List<KDialog>();
        private bool _isModel;

        public static readonly DependencyProperty HiddeShortKeyProperty = DependencyProperty.Register(
            nameof(HiddeShortKey), typeof(Visibility), typeof(KDialog), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty ShortKeyTextProperty = DependencyProperty.Register(
            nameof(ShortKeyText), typeof(string), typeof(KDialog), new PropertyMetadata(null));

        /// <summary>
        /// 快捷键提示是否显示
        /// </summary>
        public Visibility HiddeShortKey
        {
            get => (Visibility)GetValue(HiddeShortKeyProperty);
            set => SetValue(HiddeShortKeyProperty, value);
        }

        /// <summary>
        /// 快捷键提示
        /// </summary>
        public string ShortKeyText
        {
            get => (string)GetValue(ShortKeyTextProperty);
            set => SetValue(ShortKeyTextProperty, value);
        }

        public KDialog()
        {
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Closed += (s, e) => OpenDialogs.Remove(this);
            // "取消"请按 Esc (the short-key hint of the dialogs).
            KeyDown += (s, e) => { if (e.Key == Key.Escape && !e.Handled) Close(); };
            // The short-key hint goes under the dialog's own content.
            Loaded += (s, e) =>
            {
                if (App.IsHiddeShortKey || HiddeShortKey != Visibility.Visible || string.IsNullOrEmpty(ShortKeyText) || Content is DockPanel p && p.Tag == this) return;
                var content = Content as UIElement;
                Content = null;
                var panel = new DockPanel { Tag = this };
                var hint = new TextBlock { Text = ShortKeyText, Margin = new Thickness(10, 0, 10, 6), HorizontalAlignment = HorizontalAlignment.Center };
                DockPanel.SetDock(hint, Dock.Bottom);
                panel.Children.Add(hint);
                if (content != null) panel.Children.Add(content);
                Content = panel;
            };
        }

        /// <summary>
        /// 显示弹出框
        /// </summary>
        /// <param name="owner">所属窗口, null: the active window</param>
        /// <param name="isModel">true: modal, returns when closed, with the dialog result</param>
        /// <param name="isfocus">move focus to the first control when shown</param>
        public bool? Show(KWindow owner = null, bool isModel = true, bool isfocus = false)
        {
            // Not a non-modal dialog (ExceptionDialog closes itself, and would take an owned dialog with it).
            Window ownerWindow = owner ?? Application.Current?.Windows.OfType<Window>().LastOrDefault(w => w != this && w.IsActive && !(w is KDialog d && !d._isModel))
                       ?? Application.Current?.MainWindow;
            if (ownerWindow != null && ownerWindow != this && ownerWindow.IsVisible) Owner = ownerWindow;
            else WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (isfocus)
                Loaded += (s, e) => MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            _isModel = isModel;
            OpenDialogs.Add(this);
            if (isModel) return ShowDialog();
            base.Show();
            return null;
        }

        /// <summary>
        /// 关闭最上层的弹出框 (the active one, else the last opened)
        /// </summary>
        /// <param name="result">dialog result of a modal dialog (what its Show returns)</param>
        public static void CloseDialog(bool? result = null)
        {
            var dialog = OpenDialogs.LastOrDefault(d => d.IsActive) ?? OpenDialogs.LastOrDefault();
            if (dialog == null) return;
            OpenDialogs.Remove(dialog);
            if (dialog._isModel && result != null) dialog.DialogResult = result;
            else dialog.Close();
        }
    }
}
