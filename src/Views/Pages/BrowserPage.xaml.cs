/*
 * Builds a KWebBrowser on the page's Layout element and points its WebBrowser at the given address
 * while the page is still being constructed.
 */
using Callator.Huiwu.Controls;
using System;

namespace Callator.Huiwu.Views.Pages
{
    /// <summary>
    /// BrowserPage.xaml 的交互逻辑
    /// </summary>
    public partial class BrowserPage : KPage
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public BrowserPage(Uri pageUri)
        {
            InitializeComponent();
            var browser = new KWebBrowser(this.Layout);
            browser.WebBrowser.Navigate(pageUri);
        }
    }
}
