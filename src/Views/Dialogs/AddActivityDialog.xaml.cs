/*
 * Code-behind for a KDialog that loads its XAML and then hands a new VAddActivity view model to
 * InitModel, with no other logic.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// AddActivityDialog.xaml 的交互逻辑.
    /// </summary>
    public partial class AddActivityDialog : KDialog
    {
        public AddActivityDialog()
        {
            this.InitializeComponent();

            this.InitModel(new VAddActivity()); // 初始化 Command Binding 的委托
        }
    }
}
