/*
 * Dialog for entering an ID card number. It focuses the card box on open, binds a new VBindIdCard
 * model, and moves focus to the submit button when Enter is pressed in the box.
 */
using System.Windows.Input;
using Callator.Huiwu.Commands;
using Callator.Huiwu.ViewModels;
using Callator.Huiwu.Controls;


namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// BindIDCard.xaml 的交互逻辑
    /// </summary>
    public partial class BindIDCard : KDialog
    {
        VBindIdCard bindIdCard = null;
        public BindIDCard()
        {
            InitializeComponent();
            txt_card_id.Focus();
            this.bindIdCard = new VBindIdCard();
            this.InitModel(bindIdCard);
        }

        private void txt_card_id_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter only moves focus; it does not submit by itself.
                btnSubmit.Focus();
            }
        }


    }
}
