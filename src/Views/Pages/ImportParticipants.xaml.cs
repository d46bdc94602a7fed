/*
 * Loads the page's XAML, then attaches a VImportParticipants view model created with the fixed
 * argument 1; the page itself holds no further logic.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels;

namespace Callator.Huiwu.Views.Pages
{
    /// <summary>
    /// ImportParticipants.xaml 的交互逻辑
    /// </summary>
    public partial class ImportParticipants : KPage
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ImportParticipants()
        {
            this.InitializeComponent();
            this.InitModel(new VImportParticipants(1));
        }
    }
}
