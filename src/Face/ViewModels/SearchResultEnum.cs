/*
 * Seven result codes numbered 1 to 7, so a default value of 0 names no member.
 */
namespace Callator.Huiwu.Face.ViewModels
{
    public enum SearchResultEnum
    {
        暂无信息=1,
        未检索到 = 2,
        检索成功 = 3,
        签到成功=4,
        签到失败=5,
        无权限签到=6,
        禁止重复签到=7,
    }
}
