/*
 * Card-group dialog whose behaviour is in a VCardGroup view model built straight from the given
 * card design.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos.Design;
using Callator.Huiwu.ViewModels.Dialogs;

namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// CardGroupDialog.xaml 的交互逻辑
    /// </summary>
    public partial class CardGroupDialog : KDialog
    {
        public CardGroupDialog(CardDesignDto dto)
        {
            InitializeComponent();
            this.InitModel(new VCardGroup(dto));
        }
    }
}
