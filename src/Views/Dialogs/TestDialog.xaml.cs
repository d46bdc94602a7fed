using System.Windows;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Controls.Chart;
using Callator.Huiwu.Core.Messaging;

namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// TestDialog.xaml 的交互逻辑
    /// </summary>
    public partial class TestDialog : KDialog
    {
        public TestDialog()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Closes the dialog by sending "close" through the messenger instead of calling a close
        /// method on the dialog.
        /// </summary>
        private void SubmitClict(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Notify<KDialog,TestDialog>("close");
        }
    }
}
