/*
 * Code-behind for a KDialog backed by VParticipants that forwards page changes from a paging
 * control to the model's PageChangeCommand.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// AddReceiverDialog.xaml 的交互逻辑.
    /// </summary>
    public partial class AddReceiverDialog : KDialog
    {
        public AddReceiverDialog()
        {
            InitializeComponent();
            this.InitModel(new VParticipants()); // 初始化 Command Binding 的委托
        }

        /// <summary>
        /// The conditional cast skips the call when DataContext is not a VParticipants.
        /// </summary>
        private void PageHelper_OnPageChanged(object sender, PageChangedEventArgs args)
        {
            (this.DataContext as VParticipants)?.PageChangeCommand.Execute(args);
        }
    }
}
