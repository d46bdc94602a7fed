/*
 * Code-behind for a page that only loads its XAML layout and adds no logic of its own.
 */
using Callator.Huiwu.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Callator.Huiwu.Views.Pages
{
    /// <summary>
    /// NoAuthorityPage.xaml 的交互逻辑
    /// </summary>
    public partial class NoAuthorityPage : KPage
    {
        public NoAuthorityPage()
        {
            InitializeComponent();
        }
    }
}
