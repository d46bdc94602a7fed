/*
 * Loads the page's XAML and hands a new VMessageNotify view model to InitModel, which holds all
 * further behavior.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels;

namespace Callator.Huiwu.Views.Pages
{
    /// <summary>
    /// MessageNotify.xaml 的交互逻辑
    /// </summary>
    public partial class MessageNotify : KPage
    {
        public MessageNotify()
        {
            InitializeComponent();
            this.InitModel(new VMessageNotify());            
        }
    }
}
