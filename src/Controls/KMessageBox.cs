/*
 * Builds modal message dialogs from code. Each public method assembles a KDialog with an optional
 * icon and message, an optional input box, an OK button and an optional cancel button, then shows
 * it over the given or active window. OK sets DialogResult to true, so callers test for true.
 * Alert and Confirm go through OnUi, while Prop builds and shows its dialog directly on the
 * calling thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Callator.Huiwu.Controls
{
    /// <summary>
    /// 消息框: alert, confirm and text prompt, each a modal KDialog.
    /// </summary>
    public static class KMessageBox
    {
        /// <summary>
        /// 提示
        /// </summary>
        public static void Alert(string msg, KWindow owner = null, AlterIcon icon = AlterIcon.Alarm)
        {
            // Callable from any thread: the box always opens on the UI thread.
            OnUi(() => Build(msg, icon, null, "确定", null).Show(owner, true));
        }

        /// <summary>
        /// 确认; true when the first button is pressed
        /// </summary>
        public static bool Confirm(string msg, string okText = "确认", string cancelText = "取消", KWindow owner = null)
        {
            // Esc, the cancel button or closing the window each give a result other than true.
            return OnUi(() => Build(msg, AlterIcon.Alarm, null, okText, cancelText).Show(owner, true)) == true;
        }

        /// <summary>
        /// 输入文本; true and the edited text when confirmed
        /// </summary>
        public static bool Prop(ref string text, KWindow owner = null)
        {
            var box = new TextBox { Text = text, MinWidth = 260, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10) };
            // With no message, the dialog holds only the text box and the buttons; the caller's
            // text changes only on OK.
            var ok = Build(null, null, box, "确认", "取消").Show(owner, true) == true;
            if (ok) text = box.Text;
            return ok;
        }

        private static bool? OnUi(Func<bool?> show)
        {
            var dispatcher = Application.Current.Dispatcher;
            // Invoke blocks the calling thread until the modal dialog closes, so the result comes
            // back to that thread.
            return dispatcher.CheckAccess() ? show() : dispatcher.Invoke(show);
        }

        private static KDialog Build(string msg, AlterIcon? icon, UIElement input, string okText, string cancelText)
        {
            var dialog = new KDialog { Title = "提示", SizeToContent = SizeToContent.WidthAndHeight, MinWidth = 300, MaxWidth = 600 };
            var panel = new StackPanel { Margin = new Thickness(20) };
            if (msg != null)
            {
                var line = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 15) };
                if (icon != null)
                {
                    // Success and Failed each map to their own PNG under Contents/Dialog; Alarm
                    // uses the third image.
                    var file = icon == AlterIcon.Success ? "成功小" : icon == AlterIcon.Failed ? "未检索" : "提示";
                    line.Children.Add(new Image { Width = 24, Height = 24, Margin = new Thickness(0, 0, 10, 0), Source = new BitmapImage(new Uri("pack://application:,,,/Callator.Huiwu;component/Contents/Dialog/" + file + ".png")) });
                }
                line.Children.Add(new TextBlock { Text = msg, TextWrapping = TextWrapping.Wrap, MaxWidth = 500, VerticalAlignment = VerticalAlignment.Center });
                panel.Children.Add(line);
            }
            if (input != null) panel.Children.Add(input);
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            // Enter presses OK only when there is no input box, because the multi-line box
            // (AcceptsReturn) needs Enter for new lines.
            var okButton = new KButton { Content = okText, MinWidth = 80, IsDefault = input == null, Margin = new Thickness(5, 0, 5, 0) };
            okButton.Click += (s, e) => dialog.DialogResult = true;
            buttons.Children.Add(okButton);
            if (cancelText != null)
                buttons.Children.Add(new KButton { Content = cancelText, MinWidth = 80, IsCancel = true, Margin = new Thickness(5, 0, 5, 0) });
            panel.Children.Add(buttons);
            dialog.Content = panel;
            return dialog;
        }
    }
}
