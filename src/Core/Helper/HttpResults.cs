using System;

namespace Callator.Huiwu.Core.Helper
{
    /// <summary>服务器返回结果：Status 1 = 成功，否则 Message 为原因</summary>
    public class HttpResult
    {
        public int Status { get; set; }
        public string Message { get; set; }
        public bool IsSuccess => Status == 1;
    }

    public class HttpResult<T> : HttpResult
    {
        public T Data { get; set; }
    }

    /// <summary>带总数的结果：Count = 满足条件的总行数</summary>
    public class HttpResultWithCount<T> : HttpResult<T>
    {
        public int Count { get; set; }
    }

    /// <summary>请求超时</summary>
    public class WebOutTimeException : Exception
    {
        public WebOutTimeException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>网络异常（无法连接服务器）</summary>
    public class NetErrorException : Exception
    {
        public NetErrorException(string message, Exception inner = null) : base(message, inner) { }
    }
}
