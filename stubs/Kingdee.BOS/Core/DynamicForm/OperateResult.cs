// Stand-in for the Kingdee BOS platform: a message of an operation about one entity.
namespace Kingdee.BOS.Core.DynamicForm
{
    public enum MessageType
    {
        Warning
    }

    public class OperateResult
    {
        public MessageType MessageType { get; set; }

        public string Message { get; set; }

        public object PKValue { get; set; }

        public string Name { get; set; }
    }
}
