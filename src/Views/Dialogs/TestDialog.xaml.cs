/*
 * A dialog with no view model; only its XAML and a submit click handler are wired here.
 */
using System.Windows;
using Callator.Huiwu.Controls;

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
        /// Closes the dialog.
        /// </summary>
        private void SubmitClict(object sender, RoutedEventArgs e)
        {
            CloseDialog();
        }
    }
}
