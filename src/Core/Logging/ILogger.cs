/*
 * Error-only logging contract, with or without an attached exception.
 */
using System;

namespace Callator.Huiwu.Core.Logging
{
    public interface ILogger
    {
        void Error(string message);

        void Error(string message, Exception ex);
    }
}
