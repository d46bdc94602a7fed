/*
 * Code-behind for a KDialog backed by VAdvancedSearch. It sets the shortcut hint text and filters
 * keys on date pickers, so Backspace clears the date and Backspace and Enter are the only keys
 * left unhandled.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels.Dialogs;
using System.Windows.Controls;
using System.Windows.Input;

namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// AdvancedSearchDialog.xaml 的交互逻辑.
    /// </summary>
    public partial class AdvancedSearchDialog : KDialog
    {
        public AdvancedSearchDialog()
        {
            this.InitializeComponent();

            this.InitModel(new VAdvancedSearch()); // 初始化 Command Binding 的委托
            this.ShortKeyText = "\"确认\"请按 Enter ，\"取消\"请按 Esc ";
        }

        // 处理键盘清除时间列数据
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            var picker = (DatePicker)sender;
            // On key-up, Backspace sets the date to null and any other key is marked handled.
            if (e.Key == Key.Back)
            {
                picker.SelectedDate = null;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Every key except Backspace and Enter is marked handled, so later handlers do not act
            // on it.
            if (e.Key != Key.Back && e.Key != Key.Return)
            {
                e.Handled = true;
            }
        }
    }
}
