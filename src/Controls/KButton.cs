using System.Windows.Controls;

namespace Callator.Huiwu.Controls
{
    /// <summary>
    /// 按钮
    /// </summary>
    public class KButton : Button
    {
    }
}
