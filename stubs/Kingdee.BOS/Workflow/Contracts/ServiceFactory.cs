// Stand-in for the Kingdee BOS platform: the workflow center; the stand-in runs no workflow, so no user has open tasks.
using System.Collections.Generic;

namespace Kingdee.BOS.Workflow.Contracts
{
    public static class ServiceFactory
    {
        public static IWorkflowCenterService GetCenterService(Context ctx)
        {
            return new WorkflowCenterService();
        }
    }

    public interface IWorkflowCenterService
    {
        Dictionary<long, int> GetUserUnCompletedAssignCount(Context ctx, List<long> userIds);
    }

    public class WorkflowCenterService : IWorkflowCenterService
    {
        /// <summary>the users with open assignments, by user: none</summary>
        public Dictionary<long, int> GetUserUnCompletedAssignCount(Context ctx, List<long> userIds)
        {
            return new Dictionary<long, int>();
        }
    }
}
