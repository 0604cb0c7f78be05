// Stand-in for the Kingdee BOS platform: the result of a platform service call.
namespace Kingdee.BOS
{
    public class ResultInfo<T>
    {
        public bool Successful { get; set; }

        public T Result { get; set; }
    }
}
