/*
 * A KDialog with only its XAML loaded; no model or handlers are set here.
 */
using System.Windows.Controls;

namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// TimingSeedMsgDialog.xaml 的交互逻辑
    /// </summary>
    public partial class TimingSeedMsgDialog : Controls.KDialog
    {
        public TimingSeedMsgDialog()
        {
            InitializeComponent();
        }
    }

    
}
