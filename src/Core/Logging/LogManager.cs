/*
 * Appends error lines to a per-day file in a logs folder beside the program; Logger<T> returns a
 * FileLogger named after T's full name, and every FileLogger funnels into the shared Write.
 */
using System;
using System.IO;

namespace Callator.Huiwu.Core.Logging
{
    /// <summary>
    /// 日志: 追加到 {程序目录}/logs/yyyy-MM-dd.log
    /// </summary>
    public static class LogManager
    {
        private static readonly object FileLock = new object();

        public static ILogger Logger<T>() => new FileLogger(typeof(T).FullName);

        internal static void Write(string level, string category, string message, Exception ex)
        {
            var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {category}: {message}{Environment.NewLine}";
            // The exception's ToString adds its type, message and stack trace on the following
            // lines.
            if (ex != null) line += ex + Environment.NewLine;
            // One static lock serializes appends from all loggers in this process, keeping
            // concurrent lines whole.
            lock (FileLock)
            {
                // Created on each write, so a deleted logs folder reappears on the next entry.
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, $"{DateTime.Now:yyyy-MM-dd}.log"), line);
            }
        }
    }

    internal class FileLogger : ILogger
    {
        private readonly string _category;

        public FileLogger(string category)
        {
            _category = category;
        }

        public void Error(string message) => LogManager.Write("ERROR", _category, message, null);

        public void Error(string message, Exception ex) => LogManager.Write("ERROR", _category, message, ex);
    }
}
