// Stand-in for the Kingdee BOS platform: the result of a platform service call: success, message and a value.
namespace Kingdee.BOS.BusinessEntity
{
    public class ResultInfo
    {
        public ResultInfo(string message, bool successful = true)
        {
            Message = message;
            Successful = successful;
        }

        public string Message { get; set; }

        public bool Successful { get; set; }
    }

    public class ResultInfo<T> : ResultInfo
    {
        public ResultInfo(string message, T result, bool successful) : base(message, successful)
        {
            Result = result;
        }

        public T Result { get; set; }
    }
}
