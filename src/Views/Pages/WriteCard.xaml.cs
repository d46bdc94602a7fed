/*
 * Code-behind for a KPage that drives card writing through a VWriteCard model. Enter in a
 * non-empty search box runs SearchCommand. Enter on the empty box runs NextCommand once the
 * current guest has an Id and Jurisdiction 1. Enter in the card-number box runs NextCommand and
 * leaves the box enabled only while the model's step is still BindCard. Key filters pass only
 * Backspace and Enter, a CanExecute handler always disables one bound command, and a size handler
 * caps the list height.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Callator.Huiwu.Views.Pages
{
    /// <summary>
    /// WriteCard.xaml 的交互逻辑.
    /// </summary>
    public partial class WriteCard : KPage
    {
        private readonly Size _size = new Size(843, 613);

        /// <summary>
        /// Kept in a field so the key handlers can call its commands directly instead of going
        /// through DataContext.
        /// </summary>
        private readonly VWriteCard _model;

        public WriteCard()
        {
            this.InitializeComponent();
            this._model = new VWriteCard();
            this.InitModel(this._model);
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            var textBox = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                if (!string.IsNullOrEmpty(textBox.Text))
                {
                    textBox.IsEnabled = false;
                    try
                    {
                        this._model.SearchCommand.Execute(null);
                    }
                    finally // a failed search (network) must not leave the box disabled
                    {
                        textBox.Text = "";
                        textBox.IsEnabled = true;
                        textBox.Focus(); // so Enter on the empty box moves on to the next step
                    }
                }
                else if (this._model.CurrentGuest != null &&
                         this._model.CurrentGuest.Id != null &&  //表示已经通过查找方式确定了当前嘉宾
                         this._model.CurrentGuest.Jurisdiction == 1)
                {
                    this._model.NextCommand.Execute(null);
                }
            }
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            var textBox = (TextBox)sender;

            if (e.Key == Key.Return)
            {
                if (!string.IsNullOrEmpty(textBox.Text))
                {
                    // Disabled while binding; re-enabled when the bind failed or stopped (step still
                    // BindCard), so Backspace can clear the number for another card.
                    textBox.IsEnabled = false;
                    try
                    {
                        this._model.NextCommand.Execute(null);
                    }
                    finally
                    {
                        textBox.IsEnabled = this._model.CurrentWriteStep == WriteCardStep.BindCard;
                    }
                }
            }
            else if (e.Key == Key.Back)
            {
                // Clears the CardID box by name, whichever text box raised the event.
                this.CardID.Text = "";
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Lets only Backspace and Enter through and marks every other key handled before the box's
        /// own handling.
        /// </summary>
        private void OnKeyDown2(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Back && e.Key != Key.Return)
            {
                e.Handled = true;
            }
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Reports the bound command as never executable and marks the query handled so no
            // outer handler changes the answer.
            e.CanExecute = false;
            e.Handled = true;
        }

        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Example: a panel 100 high limits the list to 270 - 100 - 50 = 120.
            this.listbox.MaxHeight = 270 - e.NewSize.Height - 50;
        }
    }
}
