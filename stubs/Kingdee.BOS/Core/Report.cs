// Stand-in for the Kingdee BOS platform: report filter parameters and report headers.
using System.Collections.Generic;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS
{
    public enum SqlStorageType
    {
        Sqlvarchar,
        Sqlnvarchar,
        SqlDatetime,
        SqlInt,
        SqlDecimal,
        SqlBigInt
    }
}

namespace Kingdee.BOS.Core.List
{
    public class ListHeader
    {
        public ListHeader(string key, LocaleValue caption)
        {
            Key = key;
            Caption = caption;
            ColType = SqlStorageType.Sqlvarchar;
        }

        public string Key { get; }

        public LocaleValue Caption { get; }

        public int Width { get; set; }

        public SqlStorageType ColType { get; set; }
    }
}

namespace Kingdee.BOS.Core.Report
{
    public class ReportHeader
    {
        private readonly List<ListHeader> _childs = new List<ListHeader>();

        public ListHeader AddChild(string key, LocaleValue caption)
        {
            ListHeader header = new ListHeader(key, caption);
            _childs.Add(header);
            return header;
        }

        /// <summary>
        /// The visible argument is ignored in this stub, so every column it adds is kept as if
        /// shown, unlike the platform, where it decides whether the column is visible; only the
        /// column type is set on the header that the two-argument AddChild adds.
        /// </summary>
        public ListHeader AddChild(string key, LocaleValue caption, SqlStorageType colType, bool visible)
        {
            ListHeader header = AddChild(key, caption);
            header.ColType = colType;
            return header;
        }

        public List<ListHeader> GetChilds()
        {
            return _childs;
        }
    }

    public class FilterParameter
    {
        public string FilterString { get; set; }

        public string SortString { get; set; }

        /// <summary>the values of the report's filter form</summary>
        public DynamicObject CustomFilter { get; set; }

        /// <summary>the filter scheme that the report was opened with, if any</summary>
        public SchemeEntity SchemeEntity { get; set; }
    }

    public class SchemeEntity
    {
        public string FormID { get; set; }

        public string SchemeID { get; set; }
    }

    public interface IRptParams
    {
        /// <summary>the report's form</summary>
        string FormId { get; }

        Dictionary<string, object> CustomParams { get; }

        FilterParameter FilterParameter { get; }

        /// <summary>whether the user refreshes a report already shown</summary>
        bool IsRefresh { get; }

        /// <summary>the report's parameters (FIsShowFilter), if any</summary>
        DynamicObject ParameterData { get; }

        bool UseMaxdop { get; set; }
    }

    public class RptParams : IRptParams
    {
        public RptParams(Dictionary<string, object> customParams, FilterParameter filterParameter)
        {
            CustomParams = customParams;
            FilterParameter = filterParameter;
        }

        public Dictionary<string, object> CustomParams { get; }

        public FilterParameter FilterParameter { get; }

        public bool IsRefresh { get; set; }

        public DynamicObject ParameterData { get; set; }

        public bool UseMaxdop { get; set; }

        public string FormId { get; set; }
    }
}
