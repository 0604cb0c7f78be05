// Stand-in for the Kingdee BOS platform: the result of one entity of an operation.
namespace Kingdee.BOS.Core.DynamicForm
{
    public enum MessageType
    {
        Normal,
        Warning
    }

    public class OperateResult
    {
        public MessageType MessageType { get; set; }

        public object PKValue { get; set; }

        public bool PKValueIsNullOrEmpty
        {
            get { return PKValue == null || string.IsNullOrWhiteSpace(PKValue.ToString()) || PKValue.ToString() == "0"; }
        }

        public bool SuccessStatus { get; set; }

        public string Name { get; set; }

        public string Message { get; set; }

        public string ExtraMessage { get; set; }
    }
}
