using System.Windows.Controls;
using Callator.Huiwu.ViewModels;

namespace Callator.Huiwu.Controls
{
    /// <summary>
    /// 页面基类: cleans its view model up when unloaded (navigated away or its window closed).
    /// </summary>
    public class KPage : Page
    {
        public KPage()
        {
            // Only the page's own view model (InitModel), not one inherited from the main window.
            Unloaded += (s, e) => (ReadLocalValue(DataContextProperty) as VBase)?.Cleanup();
        }
    }
}
