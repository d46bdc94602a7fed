/*
 * Code-behind for the add-guest dialog. It binds a VAddGuestDialog, keeps the model's ErrorCount
 * in step with validation errors and rejects disallowed typed characters.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels.Dialogs;
using Visibility = System.Windows.Visibility;

namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// AddGuestDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AddGuestDialog : KDialog
    {
        private readonly VAddGuestDialog _model;

        public AddGuestDialog()
        {
            InitializeComponent();
            _model = new VAddGuestDialog();
            this.InitModel(_model);
            ShortKeyText = "\"添加\"请按 Enter ，\"取消\"请按 Esc ";
        }
        private void Error(object sender, ValidationErrorEventArgs e)
        {
            // Added raises ErrorCount and any other action lowers it, so the count tracks the
            // errors currently raised. For example, two added and one removed leave it at 1.
            if (e.Action == ValidationErrorEventAction.Added)
                _model.ErrorCount++;
            else
                _model.ErrorCount--;
        }

        /// <summary>
        /// Setting Handled cancels the typed text. Any composition with a character outside the
        /// class [0-9xX] never reaches the box.
        /// </summary>
        private void tb_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            Regex re = new Regex("[^0-9xX]+");
            e.Handled = re.IsMatch(e.Text);
        }

        private void AddGuestNameText_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit to the name text hides the error panel.
            ErrorPanel.Visibility = Visibility.Hidden;
        }

        private void tb_PreviewTextInput1(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Digits only: typing "12" passes, while "1a" matches the pattern and the whole
            // composition is rejected.
            Regex re = new Regex("[^0-9]+");
            e.Handled = re.IsMatch(e.Text);
        }
    }
}
