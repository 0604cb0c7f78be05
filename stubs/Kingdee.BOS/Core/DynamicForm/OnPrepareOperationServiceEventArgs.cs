// Stand-in for the Kingdee BOS platform: the options of an operation service that a plug-in may set before it runs.
namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class OnPrepareOperationServiceEventArgs
    {
        public OnPrepareOperationServiceEventArgs()
        {
            SupportTransaction = true;
            SurportBatchTransaction = true;
        }

        /// <summary>whether the operation runs in one database transaction</summary>
        public bool SupportTransaction { get; set; }

        public bool SurportBatchTransaction { get; set; }
    }
}
