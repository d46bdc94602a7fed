/*
 * Builds the guest sign-in dialog, deciding whether the Enter/Esc shortcut hint shows before
 * binding its view model.
 */
using System.Windows.Controls;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.ViewModels.Dialogs;

namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// SearchGuestDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SearchGuestDialog : KDialog
    {
        public SearchGuestDialog(EnrollDetailDto guest, bool isresign)
        {
            InitializeComponent();
            //如果选择的这条记录是已签过的且不是补签,或者该用户登录角色不允许签到，则隐藏快捷键提示
            if ((guest.Signer_Number > 0 && !isresign) || guest.Jurisdiction != 1)
            {
                // For example, Signer_Number 2 with isresign false hides the hint, while
                // Signer_Number 0 with Jurisdiction 1 keeps it; Collapsed also frees the hint's
                // layout space.
                HiddeShortKey = System.Windows.Visibility.Collapsed;
            }
            ShortKeyText = this.ShortKeyText = "\"签到\"请按 Enter,\"取消\"请按 Esc";
            // The view model receives the same guest and isresign flag that decided the hint.
            this.InitModel(new VSearchGuestDialog(guest, isresign));
        }
    }
}
