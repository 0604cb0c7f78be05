// Stand-in for the Kingdee BOS platform: helpers on an operation's result.
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Core.Validation
{
    public static class ValidationErrorUtils
    {
        /// <summary>whether the operation went through: a result that is there and successful</summary>
        public static bool CheckOperationResultIsSuccessed(OperationResult result)
        {
            return result != null && result.IsSuccess;
        }
    }
}
