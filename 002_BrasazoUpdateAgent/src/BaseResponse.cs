namespace Brasazo.UpdateAgent
{
    /// <summary>
    /// The server's answer: Code 200 on success, Message saying why otherwise, and the Data.
    /// </summary>
    public class BaseResponse<T>
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }

        public static BaseResponse<T> Error(string message)
        {
            return new BaseResponse<T>() { Code = -1, Message = message };
        }
    }
}
