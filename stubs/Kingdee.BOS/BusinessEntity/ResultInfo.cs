// Stand-in for the Kingdee BOS platform: the result of a call to a service: success and message, and a value.
namespace Kingdee.BOS.BusinessEntity
{
    public class ResultInfo
    {
        public bool Successful { get; set; }

        public string Message { get; set; }
    }

    public class ServiceResult<T> : ResultInfo
    {
        public T Result { get; set; }
    }
}
