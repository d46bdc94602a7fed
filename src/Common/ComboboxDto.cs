/*
 * Holds a drop-down's options as ComboboxItem entries together with the index of the selected one.
 */
using System.Collections.Generic;
using Callator.Huiwu.Controls;

namespace Callator.Huiwu.Common
{
    /// <summary>
    /// 下拉框数据：选项(Controls.ComboboxItem)与选中序号
    /// </summary>
    public class ComboboxDto
    {
        public List<ComboboxItem> items { get; set; }
        public int selectedIndex { get; set; }
    }
}
