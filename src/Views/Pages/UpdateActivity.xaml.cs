/*
 * Code-behind for the UpdateActivity page, which only loads its XAML and sets no view model in
 * code.
 */
using System.Windows;
using System.Windows.Controls;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels;
using System.Windows.Threading;



namespace Callator.Huiwu.Views.Pages
{
    /// <summary>
    /// UpdateActivity.xaml 的交互逻辑.
    /// </summary>
    public partial class UpdateActivity : Page
    {
        public UpdateActivity()
        {
            InitializeComponent();
        }
    }
}
