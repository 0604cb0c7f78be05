// Stand-in for the Kingdee BOS platform: the workflow center; the stand-in runs no workflow, its assignments stand in T_WF_ASSIGN.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;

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
        /// <summary>the number of uncompleted assignments (T_WF_ASSIGN, FSTATUS 0) of each of the users that has any</summary>
        public Dictionary<long, int> GetUserUnCompletedAssignCount(Context ctx, List<long> userIds)
        {
            string sql = "SELECT FRECEIVERID, COUNT(1) FROM T_WF_ASSIGN WHERE FSTATUS = 0 AND FRECEIVERID IN (" + string.Join(",", userIds) + ") GROUP BY FRECEIVERID";
            return DBUtils.ExecuteDataSet(ctx, sql).Tables[0].Rows.Cast<DataRow>().ToDictionary(r => Convert.ToInt64(r[0]), r => Convert.ToInt32(r[1]));
        }
    }
}
