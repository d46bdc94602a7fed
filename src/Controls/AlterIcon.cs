/*
 * Chooses the icon a KMessageBox dialog shows beside its message.
 */
namespace Callator.Huiwu.Controls
{
    /// <summary>
    /// 提示图标
    /// </summary>
    public enum AlterIcon
    {
        Success,
        Failed,
        Alarm
    }
}
