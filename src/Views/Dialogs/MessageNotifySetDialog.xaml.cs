/*
 * Message-notification settings dialog; it just loads its XAML and binds a new VMessageNotify view
 * model, which carries the behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels;

namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// MessageNotifySetDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MessageNotifySetDialog : KDialog
    {
        public MessageNotifySetDialog()
        {
            InitializeComponent();
            this.InitModel(new VMessageNotify());
        }
    }
}
