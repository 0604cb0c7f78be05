// Stand-in for the Kingdee BOS platform: the contracts of the versioned allocation of base data (its setting, versions and tables).
namespace Kingdee.BOS.Contracts.BaseService
{
    public interface IAllocationSettingService
    {
        bool BaseDataIsEnabledVerAllocation(Context ctx, string formId);
    }

    public interface IAllocatedDataVerService
    {
        bool IsEnabledVer(Context ctx, string formId, int verType);
    }

    public interface IAllocationTableService
    {
        AllocatedDataTableInfo GetTableInfo(Context ctx, string formId);
    }

    /// <summary>the tables of a base data type's allocation versions</summary>
    public class AllocatedDataTableInfo
    {
        public string MainTable { get; set; }

        public string EntryTable { get; set; }
    }
}
