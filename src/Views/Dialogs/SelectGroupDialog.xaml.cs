/*
 * Group selection dialog. It shows an Enter-to-confirm, Esc-to-cancel hint and binds a new
 * VSelectGroup model.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels.Dialogs;

namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// SelectGroupDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SelectGroupDialog : KDialog
    {
        public SelectGroupDialog()
        {
            InitializeComponent();

            this.ShortKeyText = "\"确认\"请按 Enter ，\"取消\"请按 Esc ";

            this.InitModel(new VSelectGroup());
        }
    }
}
