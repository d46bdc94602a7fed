using System;
using Callator.Huiwu.Core.Logging;

namespace Callator.Huiwu.Core.Helper
{
    /// <summary>
    /// 静态日志入口, 写入与 LogManager 相同的日志文件
    /// </summary>
    public static class DefaultLogger
    {
        private static readonly ILogger Logger = new FileLogger("Default");

        public static void Error(string message, Exception ex) => Logger.Error(message, ex);
    }
}
