using System.Windows;
using System.Windows.Controls;

namespace Callator.Huiwu.Controls
{
    /// <summary>
    /// 内嵌浏览器: puts a WebBrowser into the host panel (or decorator / content control).
    /// </summary>
    public class KWebBrowser
    {
        public WebBrowser WebBrowser { get; } = new WebBrowser();

        public KWebBrowser(FrameworkElement host)
        {
            if (host is Panel panel) panel.Children.Add(WebBrowser);
            else if (host is Decorator decorator) decorator.Child = WebBrowser;
            else if (host is ContentControl content) content.Content = WebBrowser;
        }
    }
}
