using System.Windows;
using System.Windows.Controls;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Core.Dtos.Design;
using Callator.Huiwu.ViewModels.Dialogs;

namespace Callator.Huiwu.Views.Dialogs
{
    /// <summary>
    /// ExpansionImagesDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ExpansionImagesDialog : KDialog
    {
        public ExpansionImagesDialog(int ratioIndex,ExpansionDto dto)
        {
            InitializeComponent();
            // Ratio index and design are passed unchanged to the view model.
            this.InitModel(new VExpansionImages(ratioIndex,dto));
        }
    }
}
