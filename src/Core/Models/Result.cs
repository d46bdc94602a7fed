namespace Callator.Huiwu.Core.Models
{
    /// <summary>
    /// Outcome of a local operation (e.g. reading an Excel file): success flag, data and message.
    /// </summary>
    public class Result<T>
    {
        public Result(bool isSuccess, T data, string msg, string code)
        {
            IsSuccess = isSuccess;
            Data = data;
            Msg = msg;
            Code = code;
        }

        public bool IsSuccess { get; }
        public T Data { get; }
        public string Msg { get; }
        public string Code { get; }
    }
}
