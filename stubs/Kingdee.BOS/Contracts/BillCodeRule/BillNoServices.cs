// Stand-in for the Kingdee BOS platform: the contracts of the bill number services.
namespace Kingdee.BOS.Contracts.BillCodeRule
{
    public interface IBillNoRepairService
    {
        void RemoveFormIsAutoRepairCache(Context ctx, string formId);
    }

    public interface IBillNoRuleService
    {
        void UpdateCtrlType(Context ctx, string formId, bool isCtrlOrg);
    }
}
