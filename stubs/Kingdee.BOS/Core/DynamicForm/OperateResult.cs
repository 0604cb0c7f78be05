// Stand-in for the Kingdee BOS platform: the result of an operation on one data entity.
namespace Kingdee.BOS.Core.DynamicForm
{
    public enum MessageType
    {
        Normal,
        Warning
    }

    public class OperateResult
    {
        public bool SuccessStatus { get; set; }

        public MessageType MessageType { get; set; }

        public object PKValue { get; set; }

        public string Name { get; set; }

        public string Message { get; set; }
    }
}
