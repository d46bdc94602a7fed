/*
 * Loads the XAML and hands a new VSystemUpgrade model to InitModel, which carries all of the
 * upgrade page's behavior.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Callator.Huiwu.Views.Pages
{
    /// <summary>
    /// 系统升级功能界面
    /// </summary>
    public partial class SystemUpgrade : Controls.KPage
    {

        public SystemUpgrade()
        {

            InitializeComponent();
            this.InitModel(new VSystemUpgrade());                        
        }
    }
}
