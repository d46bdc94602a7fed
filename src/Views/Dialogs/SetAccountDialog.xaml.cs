/*
 * Account settings dialog. It only loads its XAML; no view model is attached here.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels.Dialogs;

namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// SetAccountDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SetAccountDialog : KDialog
    {
        public SetAccountDialog()
        {
            InitializeComponent();
        }
    }
}
