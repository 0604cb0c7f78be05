/*
 * Once a base-data type save ends, each saved type's form-type version is bumped, along with every
 * form type whose reference rows in T_META_OBJECTTYPEREF point to it. For BD_Customer it also
 * copies the strategy type onto the BD_Customer_All and BD_GroupCustomer rows in
 * T_META_BASEDATATYPE.
 */
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Util;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.ServicePlugIn.Organization
{
	/// <summary>
	/// 基础资料类型保存插件
	/// </summary>
	public class BaseDataTypeServiceSavePlugIn : AbstractOperationServicePlugIn
	{
		/// <summary>
		/// 操作提交后
		/// </summary>
		/// <param name="e"></param>
		public override void EndOperationTransaction(EndOperationTransactionArgs e)
		{
			// A null or empty entity list does no work and goes straight to the base call.
			if (e.DataEntitys != null && e.DataEntitys.Count() > 0)
			{
                foreach (var dataEntity in e.DataEntitys)
                {
                    //表单使用此基础资料类型的表单类型也需要更新版本，解决因添加表单基础资料类型导致基础资料类型的表单类型不更新的问题。
                    string id = dataEntity["Id"].ToString();
                    // The list starts with the saved type's own id, and referencing form ids are
                    // appended after it. Example: saving X referenced by A and B gives [X, A, B].
                    List<string> formIdList = new List<string>();
                    formIdList.Add(id);
                    string sql = "SELECT FOBJECTTYPEID FROM T_META_OBJECTTYPEREF WHERE FREFOBJECTTYPEID=@FREFOBJECTTYPEID ";
                    using (IDataReader reader = DBUtils.ExecuteReader(base.Context, sql, new SqlParam("@FREFOBJECTTYPEID", System.Data.DbType.String,id)))
                    {
                        while (reader.Read())
                        {
                            formIdList.Add(reader.GetString(0));
                        }
                    }

                    // All collected ids are versioned in one call per saved type.
                    FormDBUtils.UpdateFormTypeVersion(formIdList, this.Context);

                    // The id comparison ignores case, so any casing of BD_Customer takes this
                    // branch.
                    if (id.EqualsIgnoreCase("BD_Customer"))
                    {
                        var strategyType = dataEntity["StrategyType"].ToString();
                        // Both related types receive the same strategy value as the customer type,
                        // passed as a bound parameter.
                        sql = "UPDATE T_META_BASEDATATYPE SET FSTRATEGYTYPE = @strategyType WHERE FBASEDATATYPEID in ( 'BD_Customer_All','BD_GroupCustomer')";

                        SqlParam param = new SqlParam("@strategyType", KDDbType.String, strategyType);
                        DBUtils.Execute(Context, sql, param);
                    }
                }
            }

            base.EndOperationTransaction(e);
		}
	}
}
