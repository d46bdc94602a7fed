/*
 * Collects a card number and closes the dialog with true once one is entered.
 */
using System.Windows.Input;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;

namespace Callator.Huiwu.ViewModels
{
    public class VBindIdCard : VBase
    {
        public ICommand SubmitCommand { get; }

        public VBindIdCard()
        {
            SubmitCommand=new RelayCommand(ConfirmInput);
        }

        private string _cardId;

        public string CardId
        {
            get
            {
                return _cardId;
            }
            set { _cardId = value;
                this.OnPropertyChanged(() => CardId);
            }
        }

        private void ConfirmInput()
        {
            // A null or empty CardId only raises an alert and leaves the dialog open; a
            // whitespace-only value passes this check.
            if (string.IsNullOrEmpty(CardId))
            {
                KMessageBox.Alert("请输入绑定的卡号");
                return;
            }             
            KDialog.CloseDialog(true);
        }
    }
}
