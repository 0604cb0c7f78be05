// Stand-in for the Kingdee BOS platform: an easy report's form and setting: the source form, the picked, sorted,
// grouped and summed fields.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.GroupElement;

namespace Kingdee.BOS.Core.Metadata.GroupElement
{
    /// <summary>the aggregate of a summed column, by its SQL function's name</summary>
    public enum GroupSumType
    {
        None = 0,
        Sum = 1,
        Avg = 2,
        Max = 3,
        Min = 4,
        Count = 5
    }

    public class GroupColumn
    {
        public string FieldKey { get; set; }
    }

    public class GroupSumColumn
    {
        public string FieldKey { get; set; }

        public int SumType { get; set; }
    }

    public class GroupColumnInfo
    {
        public List<GroupColumn> GroupColumns { get; set; }

        public List<GroupSumColumn> GroupSumColumns { get; set; } = new List<GroupSumColumn>();
    }
}

namespace Kingdee.BOS.Core.Report.EasyReport
{
    public enum EasyReportType
    {
        DETAILREPORT,
        DETAILREPORT_FLEX,
        SUMMARYREPORT
    }

    /// <summary>a field of the source form picked for the report</summary>
    public class PickedFieldInfo
    {
        public string FieldKey { get; set; }

        /// <summary>the key that the query selects</summary>
        public string SelectKey { get; set; }

        /// <summary>the column of the query's rows</summary>
        public string BindingFieldName { get; set; }

        /// <summary>the form of a base data field; empty for others</summary>
        public string BaseDataFormId { get; set; }

        public int FieldElementType { get; set; }

        public int Seq { get; set; }

        /// <summary>3: a column shown in a summary, and grouped by where it is not summed</summary>
        public int FieldVisibleType { get; set; }
    }

    public class EasyReportSettingInfo
    {
        public string SourceFormId { get; set; }

        public EasyReportType ReportType { get; set; }

        public List<PickedFieldInfo> SelectedFields { get; set; } = new List<PickedFieldInfo>();

        public List<PickedFieldInfo> SortedFields { get; set; } = new List<PickedFieldInfo>();

        public GroupColumnInfo GroupColumnInfo { get; set; } = new GroupColumnInfo();
    }

    public class EasyReportFormBase : Form
    {
        public EasyReportSettingInfo SettingInfo { get; set; }
    }

    public class EasyReportFormMetaData : FormMetadata
    {
        public EasyReportFormMetaData(BusinessInfo businessInfo) : base(businessInfo)
        {
        }
    }
}
