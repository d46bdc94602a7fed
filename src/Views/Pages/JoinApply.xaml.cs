/*
 * Code-behind for a page that only loads its XAML content; it attaches no view model and adds no
 * behavior.
 */
using Callator.Huiwu.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Callator.Huiwu.Views.Pages
{
    /// <summary>
    /// 入会申请页面
    /// </summary>
    public partial class JoinApply : KPage
    {
        

        public JoinApply()
        {
            InitializeComponent();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
