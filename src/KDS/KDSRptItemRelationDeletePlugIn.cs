/*
 * Blocks deletion of report item relations that appear in allocation entries. The validator first
 * queries t_Kds_ItemRelaAllocateEntry joined to t_kds_RptItemRelation and groups the returned rows
 * by FRelationId. It then checks each bill being deleted against those groups. A bill whose Id has
 * a group gets one error listing that group's FNumber values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.ServicePlugIn.KDS
{
    using Core = Kingdee.BOS.Core; // Kingdee.BOS.App.Core would hide it here
    public class KDSRptItemRelationDeletePlugIn : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// The base validators stay in place, and DeleteValidator is added for the FBillHead
        /// entity.
        /// </summary>
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            base.OnAddValidators(e);
            AbstractValidator deleteValidator = new DeleteValidator();
            deleteValidator.EntityKey = "FBillHead";

            e.Validators.Add(deleteValidator);
        }

        #region 自定义的校验器
        private class DeleteValidator : AbstractValidator
        {
            public override void Validate(Core.ExtendedDataEntity[] dataEntities, Core.Validation.ValidateContext validateContext, Context ctx)
            {
                ValidationErrorInfo errorInfo = null;

                // All Ids are gathered first so the database is queried once for the whole batch,
                // not per bill.
                long[] ids = dataEntities.Select(p => Convert.ToInt64(p.DataEntity["Id"])).ToArray();

                //查询已被分配的勾稽关系
                var allData = this.GetRelationAllcData(ids);
                // A null result means the query returned no rows, and then no bill gets an error.
                if (allData != null && allData.Count > 0)
                {
                    foreach (var item in dataEntities)
                    {
                        StringBuilder builder = new StringBuilder();
                        var id = Convert.ToInt64(item["Id"]);
                        // Bills whose Id is not a key in the grouped result pass validation.
                        if (allData.TryGetValue(id, out var iGrouping))
                        {
                            // All FNumber values in the group are joined with commas into the
                            // message, so one error per bill covers every matching row.
                            var numbers = string.Join(",", iGrouping.ToArray().Select(p => p["FNumber"].ToString()));
                            if (numbers.Length > 0)
                            {
                                builder.AppendLine(string.Format(ResManager.LoadKDString("编码为", "002006030013567", Resource.SubSystemType.KDS) + " \"{0}\" " + ResManager.LoadKDString("的报表项目勾稽关系已经被分配,不允许删除。", "002006030013570", Resource.SubSystemType.KDS), numbers));
                                // The error uses the bill's Number as the display field key and
                                // its Id as the error id.
                                errorInfo = new Core.Validation.ValidationErrorInfo(item.DataEntity["Number"].ToString(), item.DataEntity["Id"].ToString(), item.DataEntityIndex, item.RowIndex, item.DataEntity["Id"].ToString(), builder.ToString(), ResManager.LoadKDString("删除校验失败", "002006030013573", Resource.SubSystemType.KDS));
                                validateContext.AddError(item, errorInfo);
                            }
                        }
                    }
                }
            }

            private Dictionary<long, System.Linq.IGrouping<long, DynamicObject>> GetRelationAllcData(long[] ids)
            {
                StringBuilder strSql = new StringBuilder();
                strSql.Append(" SELECT A.FRelationId,B.FNumber FROM t_Kds_ItemRelaAllocateEntry A INNER JOIN t_kds_RptItemRelation B ");
                strSql.Append(" ON A.FRelationId = B.FRelationId WHERE ");
                // The Ids are formatted straight into the IN list as comma-separated numbers
                // inside an EXISTS clause. The outer join rows are returned whenever that subquery
                // finds a match.
                strSql.AppendFormat(" EXISTS (SELECT 1 FROM t_Kds_ItemRelaAllocateEntry where FRelationId in({0}))", string.Join(",", ids));
                var queryDyObj = DBUtils.ExecuteDynamicObject(this.Context, strSql.ToString(), null);
                if (queryDyObj.Count == 0)
                {
                    // Returning null instead of an empty dictionary is why the caller checks for
                    // null.
                    return null;
                }
                // Rows are grouped by FRelationId converted to long, and each group is keyed by
                // that value for lookup by bill Id.
                return queryDyObj.ToArray().GroupBy(p => Convert.ToInt64(p["FRelationId"])).ToDictionary(p => p.Key);
            }
        }
        #endregion
    }
}
