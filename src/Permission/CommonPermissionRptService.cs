/*
 * Static helpers for permission reports. They detect a batch-allocation launch and build a
 * role-scope clause for administrators. They also decide whether a report should fetch data, and
 * turn the filter scheme's custom filter values into SQL WHERE fragments. GetFilterStringBuilder
 * pairs three parallel lists by index: a custom filter property, a column name and a value type.
 * For each pair it calls the private GetFilterString and GetFieldString to produce "column in
 * (...)". It then ANDs those fragments with the scheme's own FilterString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn.Permission
{
	public class CommonPermissionRptService
	{
		public enum FieldType
		{
			intField,
			strField
		}

		/// <summary>
		/// Returns true only when CustomParams["OpenParameter"] is a Dictionary&lt;string,
		/// object&gt; whose "Parent" value has the text "BatchPermissionAllocate"; a missing or
		/// null level at any step gives false.
		/// </summary>
		public static bool IsBatchPermissionAllocate(IRptParams filter)
		{
			bool result;
			if (filter.CustomParams != null && filter.CustomParams.ContainsKey("OpenParameter") && filter.CustomParams["OpenParameter"] != null && ((Dictionary<string, object>)filter.CustomParams["OpenParameter"]).ContainsKey("Parent") && ((Dictionary<string, object>)filter.CustomParams["OpenParameter"])["Parent"] != null && ((Dictionary<string, object>)filter.CustomParams["OpenParameter"])["Parent"].ToString().Equals("BatchPermissionAllocate"))
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		public static string GetFilterString(IRptParams filter, List<string> listCustomFilterKey, List<string> listFieldKey, List<FieldType> listFieldType)
		{
			return CommonPermissionRptService.GetFilterStringBuilder(filter, listCustomFilterKey, listFieldKey, listFieldType).ToString();
		}

		/// <summary>
		/// Builds a role filter on roleAlias.FAttribute and FBelongOrg. For example, alias "r" with
		/// admin orgs 100 and 101 gives " ((r.FAttribute='1' AND r.FBelongOrg in (100,101)) OR
		/// r.FAttribute='0') ".
		/// </summary>
		public static string GetRoleScopeForPermission(Context ctx, string roleAlias)
		{
			IPermissionService permissionService = ServiceHelper.GetService<IPermissionService>();
			List<UserType> list = permissionService.AbtainUserType(ctx);
			string result = "";
			// Only the first user type decides: callers whose first type is not UserType.管理员 get
			// an empty string and must handle that.
			if (list[0] != UserType.管理员)
			{
				return result;
			}
			List<Kingdee.BOS.Core.Permission.Organization> userAdminOrg = permissionService.GetUserAdminOrg(ctx);
			if (userAdminOrg.Count > 0)
			{
				result = string.Format(" (({3}.FAttribute='{0}' AND {3}.FBelongOrg in ({1})) OR {3}.FAttribute='{2}') ", new object[]
				{
					1,
					string.Join<long>(",", from p in userAdminOrg
					select p.Id),
					0,
					roleAlias
				});
			}
			else
			{
				// With no admin orgs, the org condition comes from the permission inner service's
				// forbidden-org filter on alias.FBelongOrg instead of an explicit id list.
				string forbiddenOrgFilter = ServiceFactory.GetPermissionInnerService(ctx).GetForbiddenOrgFilter(ctx, string.Format("{0}.FBelongOrg", roleAlias));
				result = string.Format(" (({3}.FAttribute='{0}' AND {1} ) OR {3}.FAttribute='{2}') ", new object[]
				{
					1,
					forbiddenOrgFilter,
					0,
					roleAlias
				});
			}
			return result;
		}

		/// <summary>
		/// Data is fetched on refresh, or when FIsShowFilter is false, or when the current scheme
		/// is the one the user parameter service names for this form's next entry; otherwise it is
		/// not.
		/// </summary>
		public static bool CanGetReportData(Context ctx, IRptParams filter)
		{
			bool result;
			if (filter.IsRefresh)
			{
				result = true;
			}
			else if (filter.ParameterData != null && !Convert.ToBoolean(filter.ParameterData["FIsShowFilter"]))
			{
				result = true;
			}
			else if (filter.FilterParameter != null && filter.FilterParameter.SchemeEntity != null)
			{
				IUserParameterService service = ServiceHelper.GetService<IUserParameterService>();
				string nextEntrySchemeId = service.GetNextEntrySchemeId(ctx, filter.FilterParameter.SchemeEntity.FormID);
				result = filter.FilterParameter.SchemeEntity.SchemeID == nextEntrySchemeId;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// The three lists must be the same length, otherwise a KDException is thrown. For example,
		/// keys ["FOrg"], fields ["t.FORGID"], types [intField], a custom value "1, 2" and a
		/// FilterString "t.FX=1" give "t.FORGID in (1,2) and t.FX=1 ".
		/// </summary>
		public static StringBuilder GetFilterStringBuilder(IRptParams filter, List<string> listCustomFilterKey, List<string> listFieldKey, List<FieldType> listFieldType)
		{
			if (listFieldType.Count != listFieldKey.Count || listFieldKey.Count != listCustomFilterKey.Count)
			{
				throw new KDException("CommonPermissionRptService.GetFilterStringBuilder", ResManager.LoadKDString("参数不对！", "002006030013627", Resource.SubSystemType.SEC, new object[0]));
			}
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < listCustomFilterKey.Count; i++)
			{
				string filterString = CommonPermissionRptService.GetFilterString(filter, listCustomFilterKey[i], listFieldKey[i], listFieldType[i]);
				// A blank fragment, from an absent property or an empty value, is skipped, so no
				// dangling "and" is produced.
				if (!string.IsNullOrWhiteSpace(filterString))
				{
					if (stringBuilder.Length > 0)
					{
						stringBuilder.AppendFormat(" and {0} ", filterString);
					}
					else
					{
						stringBuilder.Append(filterString);
					}
				}
			}
			// The scheme's FilterString is appended last, joined with " and " only if a custom
			// fragment already exists. FilterParameter must be non-null here and in
			// GetFilterString.
			if (stringBuilder.Length > 0 && !string.IsNullOrWhiteSpace(filter.FilterParameter.FilterString))
			{
				stringBuilder.AppendFormat(" and {0} ", filter.FilterParameter.FilterString);
			}
			else if (!string.IsNullOrWhiteSpace(filter.FilterParameter.FilterString))
			{
				stringBuilder.Append(filter.FilterParameter.FilterString);
			}
			return stringBuilder;
		}

		/// <summary>
		/// Returns "" when the custom filter type has no such property or its value is null or
		/// blank.
		/// </summary>
		private static string GetFilterString(IRptParams filter, string customFilterKey, string fieldKey, FieldType fieldType)
		{
			string result;
			if (!filter.FilterParameter.CustomFilter.DynamicObjectType.Properties.ContainsKey(customFilterKey))
			{
				result = "";
			}
			else
			{
				object obj = filter.FilterParameter.CustomFilter[customFilterKey];
				if (obj != null && obj.ToString().Trim().Length > 0)
				{
					result = string.Format(fieldKey + " in ({0})", CommonPermissionRptService.GetFieldString(obj, fieldType));
				}
				else
				{
					result = "";
				}
			}
			return result;
		}

		/// <summary>
		/// A DynamicObject value is reduced to its "Id". With strField each comma-separated part is
		/// quoted and embedded quotes are doubled, so "A,B'C" becomes 'A','B''C'. Any other type
		/// returns the text unchanged.
		/// </summary>
		private static string GetFieldString(object oRange, FieldType fieldType)
		{
			string text = oRange.ToString();
			if (oRange != null && oRange is DynamicObject)
			{
				text = ((DynamicObject)oRange)["Id"].ToString();
			}
			switch (fieldType)
			{
			case FieldType.intField:
				return CommonPermissionRptService.GetIntFieldString(text);
			case FieldType.strField:
				return string.Format("'{0}'", text.Replace("'", "''").Replace(",", "','"));
			}
			return text;
		}

		/// <summary>
		/// Each comma-separated part is trimmed and parsed as a long with the invariant culture.
		/// Any non-integer part throws KDException. Otherwise it is re-rendered, so " 7,08" becomes
		/// "7,8".
		/// </summary>
		private static string GetIntFieldString(string text)
		{
			string[] values = text.Split(',');
			for (int i = 0; i < values.Length; i++)
			{
				long value;
				if (!long.TryParse(values[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				{
					throw new KDException("CommonPermissionRptService.GetFieldString", ResManager.LoadKDString("参数不对！", "002006030013627", Resource.SubSystemType.SEC, new object[0]));
				}
				values[i] = value.ToString(CultureInfo.InvariantCulture);
			}
			return string.Join(",", values);
		}
	}
}
