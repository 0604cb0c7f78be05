/*
 * Builds the data for a simple report and stores it in a named temporary table with a row-number
 * column. It loads the report's settings and the source form's metadata, then picks a detail or
 * summary SQL builder based on the report type. The detail path turns each picked field into
 * select keys through ParseSelectKey and lets the platform query service build the SQL, then swaps
 * flex display expressions into the select text. The summary path collects select keys through
 * ParseSelectKeyWithAggregate and wraps the platform query in an aggregating SELECT with an
 * optional GROUP BY. Both paths add a filter excluding bill status Z and track emitted field names
 * in one case-insensitive map so that each column is selected once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Report.EasyReport;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Metadata.GroupElement;
using Kingdee.BOS.Core.Metadata.QueryElement;

namespace Kingdee.BOS.App.ServicePlugIn.EasyReport
{
	/// <summary>
	/// 简易报表类型服务端插件
	/// </summary>
	public class EasyReportDataServicePlugIn : SysReportBaseService
        {
		/// <summary>
		/// Fields whose element type equals this code take the flex branch in ParseSelectKey, which
		/// builds a combined display text for them.
		/// </summary>
		private const int FlexElementType = 60523;

		/// <summary>
		/// 将报表数据存到临时表中
		/// </summary>
		/// <param name="filter"></param>
		/// <param name="tableName"></param>
		public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
		{
			//// 构造SQL创建临时表+插入报表数据
			EasyReportFormMetaData reportMetaData = (EasyReportFormMetaData)Kingdee.BOS.Contracts.ServiceFactory.GetMetaDataService(Context).Load(Context, filter.FormId, true);
			// The loaded metadata's form is cast to the easy-report form so that its SettingInfo
			// can be read: source form, report type, picked, sorted and grouped fields.
			EasyReportFormBase form = (EasyReportFormBase)reportMetaData.BusinessInfo.GetForm();
			EasyReportSettingInfo settingInfo = form.SettingInfo;
			// 源单据元数据
			FormMetadata srcBillMetadata = (FormMetadata)ServiceFactory.GetMetaDataService(Context).Load(Context, settingInfo.SourceFormId, true);
			// If ReportType matches none of the cases below, both values stay null.
			string dataSql = null;
			string sortList = null;
			switch (settingInfo.ReportType)
			{
				case EasyReportType.DETAILREPORT:
					{
						dataSql = getDataSqlByDetail(filter, tableName, srcBillMetadata, settingInfo, out sortList);
					}
					break;
				// Flex detail reports share the detail builder. Flex fields are recognised inside
				// ParseSelectKey by element type, not by report type.
				case EasyReportType.DETAILREPORT_FLEX:
					{
						dataSql = getDataSqlByDetail(filter, tableName, srcBillMetadata, settingInfo, out sortList);
					}
					break;
				case EasyReportType.SUMMARYREPORT:
					{
						dataSql = getDataSqlBySummary(filter, tableName, srcBillMetadata, settingInfo, out sortList);
					}
					break;
			}
			// Subclasses may rewrite the comma-separated sort columns before they drive row
			// numbering.
			sortList = GetExtendSortFieldList(sortList);
			StringBuilder sqlBuilder = new StringBuilder();

			//动态生成RID的排序规则
			string prefix = "";
			// ROW_NUMBER requires an ORDER BY, so with no sort fields the constant (SELECT 0) is
			// used and row order is left to the database. Example: sort fields FDate and FBillNo
			// give " ORDER BY FDate,FBillNo".
			string orderBy = " ORDER BY " + (string.IsNullOrEmpty(sortList) ? "(SELECT 0)" : sortList);
			// The row-number expression is kept in the inherited KSQL_SEQ as well as placed into
			// the SQL below.
			KSQL_SEQ =string.Format("ROW_NUMBER() OVER({0}) FIDENTITYID", orderBy);
			// Template slots: {0} is the FIDENTITYID row number, {1} the temp table and {2} the
			// data query, used as derived table S. SELECT ... INTO creates and fills the table in
			// one statement, so the sort columns must be column names of S.
			sqlBuilder.Append(prefix).Append(" SELECT ").Append(" S.*,{0} ").Append("\n")
                      .Append("\t into {1}").Append("\n")
                      .Append(" FROM ").Append(" (").Append("\n")
                      .Append("{2}").Append("\n")
                      .Append(") S ").Append("\n");
			string createTableSql = string.Format(sqlBuilder.ToString(), KSQL_SEQ, tableName, dataSql);
			// Runs with a timeout value of 300. The temp table exists only after this succeeds,
			// and the base implementation is called after it.
			DBUtils.ExecuteWithTime(Context, createTableSql, null, 300);
			base.BuilderReportSqlAndTempTable(filter, tableName);
		}

		/// <summary>
		/// 明细报表取数SQL
		/// </summary>
		private string getDataSqlByDetail(IRptParams filter, string tableName, FormMetadata srcBillMetadata, EasyReportSettingInfo settingInfo, out string sortList)
		{
			// The comma-separated list later given to SelectorItemInfo.CreateItems. It starts with
			// the source form's primary key, so each row carries its bill id.
			StringBuilder selectFields = new StringBuilder();
			// Maps a flex field's column name to the ';'-joined display expression that replaces
			// it in the generated SELECT text.
			Dictionary<string, string> selectKeysToReplace = new Dictionary<string, string>();
			// Field names already emitted, compared case-insensitively, so that ParseSelectKey can
			// skip repeated columns.
			Dictionary<string, string> dicSelectField = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			selectFields.Append(srcBillMetadata.BusinessInfo.GetForm().PkFieldName);
			foreach (PickedFieldInfo fieldInfo in settingInfo.SelectedFields)
			{
				// Returns null when the keys are already present. For base-data or flex fields it
				// may return several comma-separated keys.
				string selectKey = ParseSelectKey(srcBillMetadata, fieldInfo, selectFields, selectKeysToReplace, dicSelectField);
				if (!string.IsNullOrEmpty(selectKey))
				{
					selectFields.Append(",").Append(selectKey);
				}
			}
			// The hook receives the default list. An empty result falls back to the default
			// instead of selecting nothing.
			string selectedFields = GetExtendSelectedFields(selectFields.ToString());
			if (string.IsNullOrEmpty(selectedFields))
			{
				selectedFields = selectFields.ToString();
			}
			StringBuilder sortBuilder = new StringBuilder();
			// Sort fields keep their setting order here, while the summary path orders them by
			// Seq. The leading comma is stripped below, so with no sort fields sortList is empty.
			foreach (PickedFieldInfo sortField in settingInfo.SortedFields)
			{
				sortBuilder.Append(",").Append(sortField.BindingFieldName);
			}
			if (sortBuilder.Length > 0)
			{
				sortBuilder.Remove(0, 1);
			}
			sortList = sortBuilder.ToString();
			QueryBuilderParemeter queryParam = new QueryBuilderParemeter
			{
				FormId = settingInfo.SourceFormId,
				BusinessInfo = srcBillMetadata.BusinessInfo,
				TableName = tableName,
				SelectItems = SelectorItemInfo.CreateItems(selectedFields),
				FilterClauseWihtKey = GetExtendFilter(srcBillMetadata, filter.FilterParameter.FilterString)
			};
			// The platform query service builds a QueryObject from the select items, filter and
			// source metadata. ToSqlQueryString then joins its SQL parts.
			QueryObject queryObject = ServiceHelper.GetService<IQueryService>().GetQueryObject(Context, queryParam);
			return ToSqlQueryString(queryObject, selectKeysToReplace);
		}

		[Obsolete("use GetExtendSelectedFields(string defaultSelectedFields)")]
		protected virtual string GetExtendSelectedFields()
		{
			return "";
		}

		/// <summary>
		/// The default keeps the list unchanged. Returning an empty string makes the caller use the
		/// default list.
		/// </summary>
		protected virtual string GetExtendSelectedFields(string defaultSelectedFields)
		{
			return defaultSelectedFields;
		}

		/// <summary>
		/// 解析字段的查询Key
		/// </summary>
		private string ParseSelectKey(FormMetadata srcBillMetadata, PickedFieldInfo fieldInfo, StringBuilder sb, Dictionary<string, string> selectKeysToReplace = null, Dictionary<string, string> dicSelectField = null)
		{
			// A caller that omits the map gets a fresh one, so duplicate tracking then covers only
			// this single call.
			if (dicSelectField == null)
			{
				dicSelectField = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			}
			QueryInfo queryInfo = srcBillMetadata.BusinessInfo.GetQueryInfo();
			if (!string.IsNullOrEmpty(fieldInfo.BaseDataFormId))
			{
				// Base-data keys look like Ref_Prop, and stripping the last underscore segment
				// gives the referencing field. Example: FMaterialId_FNumber gives lastKey FNumber
				// and refFieldKey FMaterialId.
				string lastKey = fieldInfo.FieldKey.Split('_').LastOrDefault();
				string refFieldKey = fieldInfo.FieldKey.Replace("_" + lastKey, "");
				string selectKeys = fieldInfo.SelectKey;
				// Recording the picked field first keeps the sibling loop from adding its own name
				// again.
				dicSelectField[fieldInfo.FieldKey] = fieldInfo.SelectKey;
				if (queryInfo.SelectRefFieldsMap.ContainsKey(refFieldKey))
				{
					List<SelectField> refFields = queryInfo.SelectRefFieldsMap[refFieldKey];
					foreach (SelectField selectField in refFields)
					{
						// Each other referenced property of the same base-data field that is not
						// yet emitted is added, aliased to its field name, so sibling columns come
						// along with the picked one.
						if (string.Compare(selectField.FieldName, fieldInfo.FieldKey, StringComparison.OrdinalIgnoreCase) != 0 && !dicSelectField.ContainsKey(selectField.FieldName))
						{
							string aliasField = string.Format("{0} As {1}", selectField.Key, selectField.FieldName);
							dicSelectField[selectField.FieldName] = selectField.Key;
							selectKeys = selectKeys + "," + aliasField;
						}
					}
				}
				// ContainsEx matches whole comma- or space-terminated items, so a key list already
				// in the select list is not appended twice.
				if (!sb.ToString().ToUpperInvariant().ContainsEx(selectKeys.ToUpperInvariant()))
				{
					return selectKeys;
				}
				return null;
			}
			// A flex field with referenced sub-fields gets each sub-field as an aliased column. It
			// also gets a ';'-joined text expression of its display properties, which later
			// replaces the field's own column.
			if (fieldInfo.FieldElementType == FlexElementType && queryInfo.SelectRefFieldsMap.ContainsKey(fieldInfo.FieldKey))
			{
				string selectKeys = fieldInfo.SelectKey;
				List<SelectField> refFields = queryInfo.SelectRefFieldsMap[fieldInfo.FieldKey];
				string displayExpr = "";
				// SQL string concatenation with a literal ';'. The leading copy is cut off below,
				// so display columns A and B end up as " tochar(A) || ';' || tochar(B) As
				// <SelectKey>".
				string separator = " || ';' || ";
				string selectFieldName = fieldInfo.SelectKey;
				foreach (SelectField selectField in refFields)
				{
					if (string.Compare(selectField.FieldName, fieldInfo.FieldKey, true) != 0)
					{
						string aliasField = string.Format("{0} As {1}", selectField.Key, selectField.FieldName);
						if (!sb.ToString().ToUpperInvariant().ContainsEx(aliasField.ToUpperInvariant()))
						{
							selectKeys = selectKeys + "," + aliasField;
							SelectFlexField flexField = selectField as SelectFlexField;
							// Only display properties other than FOPCODE feed the display text.
							if (flexField != null && flexField.IsDisplayProperty && string.Compare(flexField.DispalyFieldName, "FOPCODE", true) != 0)
							{
								displayExpr = displayExpr + separator + " tochar(" + selectField.GetSelectFieldNameNoAs() + ")";
							}
						}
					}
					else
					{
						// The entry naming the flex field itself supplies the column name that
						// ToSqlQueryString searches for when it swaps in the display expression.
						selectFieldName = selectField.GetSelectFieldName();
					}
				}
				if (!string.IsNullOrEmpty(displayExpr))
				{
					// Substring removes the separator that precedes the first tochar term.
					displayExpr = string.Format("{0} As {1}", displayExpr.Substring(separator.Length), fieldInfo.SelectKey);
					if (selectKeysToReplace != null)
					{
						selectKeysToReplace.Add(selectFieldName, displayExpr);
					}
				}
				if (!sb.ToString().ToUpperInvariant().ContainsEx(selectKeys.ToUpperInvariant()))
				{
					return selectKeys;
				}
				return null;
			}
			// For plain fields the select key doubles as the duplicate marker, so a second picked
			// field with the same key returns null.
			if (!dicSelectField.ContainsKey(fieldInfo.SelectKey))
			{
				dicSelectField[fieldInfo.SelectKey] = fieldInfo.SelectKey;
				return fieldInfo.SelectKey;
			}
			return null;
		}

		/// <summary>
		/// 汇总报表取数SQL
		/// </summary>
		private string getDataSqlBySummary(IRptParams filter, string tableName, FormMetadata srcBillMetadata, EasyReportSettingInfo settingInfo, out string sortList)
		{
			StringBuilder selectFields = new StringBuilder();
			// The outer select list. Summed fields get their sum function and all other fields get
			// max(), so every outer column is an aggregate.
			StringBuilder aggregateFields = new StringBuilder();
			StringBuilder groupByFields = new StringBuilder();
			// GROUP BY columns, kept unique case-insensitively. They come from the configured
			// group columns and from non-summed fields with FieldVisibleType 3.
			HashSet<string> groupFieldSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			Dictionary<string, string> dicSelectField = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			// The primary key goes only into the inner query. The outer aggregate list never
			// includes it, so rows are not split per bill.
			selectFields.Append(srcBillMetadata.BusinessInfo.GetForm().PkFieldName);
			// A null GroupColumns list counts as no group columns.
			List<GroupColumn> groupColumns = settingInfo.GroupColumnInfo.GroupColumns ?? new List<GroupColumn>();
			// Fields are walked in Seq order, so the output column order follows the configured
			// sequence.
			foreach (PickedFieldInfo item in settingInfo.SelectedFields.OrderBy(sf => sf.Seq))
			{
				GroupColumn groupColumn = groupColumns.FirstOrDefault(x => x.FieldKey.Equals(item.FieldKey, StringComparison.OrdinalIgnoreCase));
				if (groupColumn != null)
				{
					groupFieldSet.Add(item.BindingFieldName);
				}
				bool isSum = false;
				// SingleOrDefault yields 0 when the field has no sum setting, and only a positive
				// SumType marks the field as summed.
				int sumTypeValue = settingInfo.GroupColumnInfo.GroupSumColumns
					.Where(g => g.FieldKey == item.FieldKey)
					.Select(g => g.SumType)
					.SingleOrDefault();
				GroupSumType sumType = default(GroupSumType);
				if (sumTypeValue > 0 && Enum.TryParse<GroupSumType>(sumTypeValue.ToString(), out sumType))
				{
					isSum = true;
				}
				if (isSum)
				{
					// The enum member's name is used directly as the SQL function, and the binding
					// field name is kept as the alias. Example: for FQty the column becomes
					// "<name>(FQty) As FQty".
					string sumName = Enum.GetName(typeof(GroupSumType), sumType);
					aggregateFields.Append(",").Append(string.Format("{0}({1}) As {2}", sumName, item.BindingFieldName, item.BindingFieldName));
				}
				// Non-summed fields with FieldVisibleType 3 also become grouping columns.
				if (!isSum && item.FieldVisibleType == 3)
				{
					groupFieldSet.Add(item.BindingFieldName);
				}
				string selectKeys = "";
				string selectKeysWithAggregate = "";
				ParseSelectKeyWithAggregate(srcBillMetadata, item, selectFields, out selectKeys, out selectKeysWithAggregate, dicSelectField);
				if (!string.IsNullOrEmpty(selectKeys))
				{
					selectFields.Append(",").Append(selectKeys);
					// Summed fields already have their aggregate in the outer list, so the max()
					// form is added only for the others. The inner select gets the raw keys either
					// way.
					if (!isSum)
					{
						aggregateFields.Append(",").Append(selectKeysWithAggregate);
					}
				}
			}
			// Drops the comma placed before the first aggregate entry.
			aggregateFields.Remove(0, 1);
			groupByFields.Append(string.Join(",", groupFieldSet));
			StringBuilder sortBuilder = new StringBuilder();
			// Ordered by Seq. The sort columns are binding field names, which are the outer
			// query's column aliases.
			foreach (PickedFieldInfo sortField in settingInfo.SortedFields.OrderBy(sf => sf.Seq))
			{
				sortBuilder.Append(",").Append(sortField.BindingFieldName);
			}
			if (sortBuilder.Length > 0)
			{
				sortBuilder.Remove(0, 1);
			}
			sortList = sortBuilder.ToString();
			QueryBuilderParemeter queryParam = new QueryBuilderParemeter
			{
				FormId = settingInfo.SourceFormId,
				BusinessInfo = srcBillMetadata.BusinessInfo,
				TableName = tableName,
				SelectItems = SelectorItemInfo.CreateItems(selectFields.ToString()),
				FilterClauseWihtKey = GetExtendFilter(srcBillMetadata, filter.FilterParameter.FilterString)
			};
			QueryObject queryObject = ServiceHelper.GetService<IQueryService>().GetQueryObject(Context, queryParam);
			StringBuilder sqlBuilder = new StringBuilder();
			// The platform query becomes derived table Ori. GROUP BY is written only when grouping
			// columns exist; otherwise the aggregates collapse the whole result into one row.
			sqlBuilder.Append("\t\t").Append(" SELECT ").Append("{0}").Append("\n")
				.Append("\t\t").Append(" FROM ").Append(" (").Append("\n")
				.Append("\t\t").Append("{1}").Append("\n")
				.Append("\t\t").Append(") Ori ").Append("\n")
				.Append("\t\t").Append(groupFieldSet.Count > 0 ? " GROUP BY " : "").Append("{2}").Append("\n");
			// Uses the shared QueryUtilExtend conversion, so summary reports get no flex
			// display-expression replacement.
			return string.Format(sqlBuilder.ToString(), aggregateFields.ToString(), QueryUtilExtend.ToSqlQueryString(queryObject), groupByFields.ToString());
		}

		/// <summary>
		/// 解析字段的查询Key及其聚合表达式
		/// </summary>
		private void ParseSelectKeyWithAggregate(FormMetadata srcBillMetadata, PickedFieldInfo fieldInfo, StringBuilder sb, out string selectKeys, out string selectKeysWithAggregate, Dictionary<string, string> dicSelectField)
		{
			if (dicSelectField == null)
			{
				dicSelectField = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			}
			QueryInfo queryInfo = srcBillMetadata.BusinessInfo.GetQueryInfo();
			// Follows ParseSelectKey's base-data branch, but also builds matching max()
			// expressions over the aliased names so that the outer grouping query can reference
			// them.
			if (!string.IsNullOrEmpty(fieldInfo.BaseDataFormId))
			{
				string lastKey = fieldInfo.FieldKey.Split('_').LastOrDefault();
				string refFieldKey = fieldInfo.FieldKey.Replace("_" + lastKey, "");
				string keys = fieldInfo.SelectKey;
				// The outer query refers to the binding field name, which the inner query exposes
				// as a column; for example, binding name B gives "max(B) As B".
				string aggregateKeys = string.Format("max({0}) As {1}", fieldInfo.BindingFieldName, fieldInfo.BindingFieldName);
				dicSelectField[fieldInfo.FieldKey] = fieldInfo.SelectKey;
				if (queryInfo.SelectRefFieldsMap.ContainsKey(refFieldKey))
				{
					List<SelectField> refFields = queryInfo.SelectRefFieldsMap[refFieldKey];
					foreach (SelectField selectField in refFields)
					{
						if (string.Compare(selectField.FieldName, fieldInfo.FieldKey, true) != 0 && !dicSelectField.ContainsKey(selectField.FieldName))
						{
							string aliasField = string.Format("{0} As {1}", selectField.Key, selectField.FieldName);
							dicSelectField[selectField.FieldName] = selectField.Key;
							keys = keys + "," + aliasField;
							aggregateKeys = aggregateKeys + "," + string.Format("max({0}) As {1}", selectField.FieldName, selectField.FieldName);
						}
					}
				}
				// Both outputs are null when the key list is already present, which makes the
				// caller skip the field's keys.
				if (!sb.ToString().ToUpperInvariant().ContainsEx(keys.ToUpperInvariant()))
				{
					selectKeys = keys;
					selectKeysWithAggregate = aggregateKeys;
					return;
				}
				selectKeys = null;
				selectKeysWithAggregate = null;
				return;
			}
			// There is no flex branch here. Every other field is a single key with a max()
			// aggregate.
			if (!dicSelectField.ContainsKey(fieldInfo.SelectKey))
			{
				dicSelectField[fieldInfo.SelectKey] = fieldInfo.SelectKey;
				selectKeys = fieldInfo.SelectKey;
				selectKeysWithAggregate = string.Format("max({0}) As {1}", fieldInfo.BindingFieldName, fieldInfo.BindingFieldName);
				return;
			}
			selectKeys = null;
			selectKeysWithAggregate = null;
		}

		/// <summary>
		/// 扩展过滤条件：排除单据状态为Z的数据
		/// </summary>
		protected virtual string GetExtendFilter(FormMetadata srcBillMetadata, string filter)
		{
			Field billStatusField = srcBillMetadata.BusinessInfo.GetBillStatusField();
			// The exclusion applies only when the bill status field sits on the header entity and
			// has a column name.
			if (billStatusField != null && billStatusField.Entity is HeadEntity && !string.IsNullOrEmpty(billStatusField.FieldName))
			{
				QueryInfo queryInfo = srcBillMetadata.BusinessInfo.GetQueryInfo();
				// Prefers the query's full field name and falls back to the field key when that is
				// empty.
				string statusFieldName = queryInfo.GetSelectField(billStatusField.Key).FullFieldName;
				if (string.IsNullOrEmpty(statusFieldName))
				{
					statusFieldName = billStatusField.Key;
				}
				// Example: filter "FQty > 0" with status column S gives "FQty > 0 and S <> 'Z'".
				string statusFilter = string.Format("{0} <> '{1}'", statusFieldName, "Z");
				if (!string.IsNullOrEmpty(filter))
				{
					return filter + " and " + statusFilter;
				}
				return statusFilter;
			}
			// Without a usable status field the caller's filter passes through unchanged,
			// including null or empty.
			return filter;
		}

		/// <summary>
		/// Override to alter the comma-separated ORDER BY list used for row numbering. The default
		/// returns it unchanged.
		/// </summary>
		protected virtual string GetExtendSortFieldList(string sortFieldList)
		{
			return sortFieldList;
		}

		/// <summary>
		/// Reassembles a QueryObject's SQL parts into one statement and can swap flex columns for
		/// their display expressions. A null query gives an empty string.
		/// </summary>
		private string ToSqlQueryString(QueryObject oQuery, Dictionary<string, string> selectKeysToReplace = null)
		{
			if (oQuery == null)
			{
				return "";
			}
			StringBuilder sqlBuilder = new StringBuilder();
			string selectSql = oQuery.SQLSelect;
			if (selectKeysToReplace != null && selectKeysToReplace.Count > 0)
			{
				foreach (KeyValuePair<string, string> pair in selectKeysToReplace)
				{
					// The select text is upper-cased before each replacement so the match ignores
					// case. The replacement values are inserted as given.
					selectSql = selectSql.ToUpperInvariant().Replace(pair.Key.ToUpperInvariant(), pair.Value);
				}
			}
			sqlBuilder.Append(" SELECT ").Append(oQuery.IsDistincted ? " DISTINCT " : "").Append(selectSql);
			sqlBuilder.Append(" FROM ").Append(oQuery.SQLFrom);
			// Each optional clause is added only when the query object has non-blank text for it.
			if (!string.IsNullOrWhiteSpace(oQuery.SQLWhere))
			{
				sqlBuilder.Append(" WHERE ").Append(oQuery.SQLWhere);
			}
			if (!string.IsNullOrWhiteSpace(oQuery.SQLOrderBy))
			{
				sqlBuilder.Append(" ORDER BY ").Append(oQuery.SQLOrderBy);
			}
			if (!string.IsNullOrWhiteSpace(oQuery.SQLGroupBy))
			{
				sqlBuilder.Append(" GROUP BY ").Append(oQuery.SQLGroupBy);
			}
			return sqlBuilder.ToString();
		}
	}

	/// <summary>
	/// A substring test that also requires the match to be followed by a space, a comma or the end
	/// of the source; only the end of the match is checked. Example: "A,BC" with target "B" gives
	/// false, while "A,B" gives true.
	/// </summary>
	public static class StringContainsExtend
	{
		public static bool ContainsEx(this string source, string target)
		{
            if (!source.Contains(target))
            {
                return false;
            }
            // The appended space makes a match at the very end count as terminated.
            var asource = source + " ";
            if (asource.Contains(target + " ") || asource.Contains(target + ","))
            {
              return true;
            }
            return false;
		}
	}
}
