namespace Callator.Huiwu.Common
{
    /// <summary>
    /// 全局枚举(用法：GlobleEnums.SignResult 或 using static)
    /// </summary>
    public static class GlobleEnums
    {
        /// <summary>
        /// 检索/签到结果
        /// </summary>
        public enum SignResult
        {
            UnFound,
            Success,
            Fail
        }
    }
}
