using Callator.Huiwu.Controls;

namespace Callator.Huiwu.Views.Pages
{
    /// <summary>
    /// ExpiredPage.xaml 的交互逻辑
    /// </summary>
    public partial class ExpiredPage : KPage
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ExpiredPage()
        {
            // No view model is set; the page shows only its markup.
            this.InitializeComponent();
        }
    }
}
