// Stand-in for the Kingdee BOS platform: the bill number services; their caches and metadata are outside, so each call is reported.
using System;
using Kingdee.BOS.Contracts.BillCodeRule;

namespace Kingdee.BOS.App.Core
{
    public class BillNoRepairService : IBillNoRepairService
    {
        public void RemoveFormIsAutoRepairCache(Context ctx, string formId)
        {
            Console.Error.WriteLine("BillNoRepairService.RemoveFormIsAutoRepairCache formId={0}", formId);
        }
    }

    public class BillNoRuleService : IBillNoRuleService
    {
        public void UpdateCtrlType(Context ctx, string formId, bool isCtrlOrg)
        {
            Console.Error.WriteLine("BillNoRuleService.UpdateCtrlType formId={0} isCtrlOrg={1}", formId, isCtrlOrg);
        }
    }
}
