/*
 * A drop-down option; ToString returns the name, which list controls then display as its text.
 */
namespace Callator.Huiwu.Controls
{
    /// <summary>
    /// 下拉框选项
    /// </summary>
    public class ComboboxItem
    {
        public string id { get; set; }
        public string name { get; set; }

        public override string ToString() => name;
    }
}
