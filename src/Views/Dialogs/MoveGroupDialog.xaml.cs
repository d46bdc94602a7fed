/*
 * Moves the given enroll ids to another group. The id list goes to a VMoveGroup view model, and
 * the hint names Enter for move and Esc for cancel.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels.Dialogs;
using System.Collections.Generic;

namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// MoveGroupDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MoveGroupDialog : KDialog
    {
        public MoveGroupDialog(List<string> enrollIds)
        {
            InitializeComponent();
            this.InitModel(new VMoveGroup(enrollIds));
            this.ShortKeyText = "\"移动\"请按 Enter,\"取消\"请按 Esc";
        }
    }
}
