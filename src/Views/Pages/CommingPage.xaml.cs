/*
 * Binds the page to a VComming view model built from the caller's SignTimerDto and face flag,
 * which defaults to false, after InitializeComponent has created the XAML elements.
 */
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.ViewModels;
using Callator.Huiwu.Core.Helper;

namespace Callator.Huiwu.Views.Pages
{
    /// <summary>
    /// CommingPage.xaml 的交互逻辑
    /// </summary>
    public partial class CommingPage : KPage
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public CommingPage(SignTimerDto dto, bool isface = false)
        {
            this.InitializeComponent();
            this.InitModel(new VComming(dto, isface));
        }
    }
}
