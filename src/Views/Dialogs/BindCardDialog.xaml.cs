/*
 * Lets the user type a card id and binds it through a VBindCardDialog view model created from the
 * enroll id. Editing the text hides any earlier error. The key handlers mark every key other than
 * Enter and Backspace as handled. Enter runs the view model's bind command directly, and Backspace
 * wipes the whole box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Core.Logging;
using Callator.Huiwu.ViewModels.Dialogs;
using Callator.Huiwu.Controls;

namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// BindCardDialog.xaml 的交互逻辑
    /// </summary>
    public partial class BindCardDialog : KDialog
    {
        /// <summary>
        /// Kept so the Enter key handler can run the same bind command as the button.
        /// </summary>
        private VBindCardDialog _model;

        public BindCardDialog(string enrollid)
        {
            InitializeComponent();
            _model = new VBindCardDialog(enrollid);
            this.InitModel(_model);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Any change to the text hides the previous error and empties its message.
            ErrorPanel.Visibility = Visibility.Hidden;
            ErrorTxt.Text = "";
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Follows the button's state, so Enter does nothing while the button is disabled
                // or the box is empty.
                if (BtnBind.IsEnabled && !string.IsNullOrEmpty(TxtCardId.Text))
                {
                    _model.BindCardCommand.Execute(null);
                }
            }
            else if (e.Key == Key.Back)
            {
                // Backspace clears the entire id, not just one character.
                TxtCardId.Text = "";
            }
            else
            {
                e.Handled = true;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only Backspace and Enter get past key-down; every other key is marked handled here.
            if (e.Key != Key.Back && e.Key != Key.Return)
            {
                e.Handled = true;
            }
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command tied to this binding is always reported as unavailable, and Handled
            // stops the query from going further.
            e.CanExecute = false;
            e.Handled = true;
        }
    }
}
