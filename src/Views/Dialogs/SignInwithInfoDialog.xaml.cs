/*
 * Shows the sign-in-with-info dialog for one guest, whose EnrollDetailDto goes to a new
 * VSignInwithInfoDialog bound as the dialog's model.
 */
using System.Windows.Controls;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.ViewModels.Dialogs;

namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// SignInwithInfoDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SignInwithInfoDialog : KDialog
    {
        public SignInwithInfoDialog(EnrollDetailDto guest)
        {
            InitializeComponent();
            this.InitModel(new VSignInwithInfoDialog(guest));
        }
    }
}
