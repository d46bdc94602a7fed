/*
 * Reads and saves a meeting's extension-screen style through NewRestHelper. Reading turns a non-1
 * status, a network failure or a time-out into null; saving returns the raw result and lets its
 * exceptions through to the caller.
 */
using System;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Core.Models.Entities;

namespace Callator.Huiwu.Common
{
    /// <summary>
    /// 扩展屏样式的读取与保存 (through NewRestHelper)
    /// </summary>
    public static class ExpansionRequestHelper
    {
        /// <summary>活动的扩展屏样式 (type 0 欢迎屏, 1 人脸屏); 未保存过时为默认样式; 失败返回 null</summary>
        public static Meeting_Expansion_Screen GetExpansion(string meetingId, int type)
        {
            try
            {
                var result = NewRestHelper.Instance.GetExpansion(meetingId, type);
                // Status 1 marks success; any other status gives null, the same as a failure.
                return result.Status == 1 ? result.Data : null;
            }
            catch (Exception ex) when (ex is NetErrorException || ex is WebOutTimeException)
            {
                // Exceptions of other types are not caught here and reach the caller.
                App.Logger.Error(ex.Message, ex);
                return null;
            }
        }

        /// <summary>保存扩展屏样式</summary>
        public static HttpResult UpdateExpasion(Meeting_Expansion_Screen model)
        {
            return NewRestHelper.Instance.UpdateExpansion(model);
        }
    }
}
