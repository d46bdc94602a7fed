/*
 * Edits one word. Save hands the current text to the callback and closes with true. Insert puts
 * the chosen combo item's DataContext text at the caret.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Callator.Huiwu.Controls;

namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// EditWordDialog.xaml 的交互逻辑
    /// </summary>
    public partial class EditWordDialog : KDialog
    {
        public EditWordDialog(string word, Action<string> wordAction)
        {
            InitializeComponent();
            TxtWord.Text = word;
            SaveBtn.Click += (sender, e) =>
            {
                wordAction?.Invoke(TxtWord.Text);
                CloseDialog(true);
            };

            InsertBtn.Click += (sender, e) =>
            {
                // Item 0 counts as no choice, so nothing is inserted.
                if (VariableCmb.SelectedIndex == 0) return;

                var val = (VariableCmb.SelectedItem as ComboBoxItem)?.DataContext?.ToString();

                if (string.IsNullOrWhiteSpace(val)) return;

                var index = TxtWord.CaretIndex;

                TxtWord.Text = TxtWord.Text.Insert(index, val);
                // Moves the caret past the inserted text. For example, inserting "{name}" at index
                // 3 leaves the caret at 9.
                TxtWord.CaretIndex = index + val.Length;
            };
        }
    }
}
