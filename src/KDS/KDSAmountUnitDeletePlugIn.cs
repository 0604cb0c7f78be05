/*
 * Blocks deleting an amount unit that any report still uses. OnAddValidators attaches a nested
 * validator to the header entity. For each entity, the validator queries t_Kds_Rpt joined to
 * t_bd_Amountunit on the unit id. If any row comes back, it adds an error-level message naming the
 * unit's number.
 */
using System;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.KDSReportEntity.Expressions;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Orm.DataEntity;
using System.Data;
using Kingdee.BOS.Orm.Metadata.EntityElement;
using Kingdee.BOS.SqlBuilder;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.App.ServicePlugIn.KDS
{
    /// <summary>
    /// 金额单位服务端插件
    /// </summary>
    public class KDSAmountUnitDeletePlugIn : AbstractOperationServicePlugIn
    {
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            base.OnAddValidators(e);

            var amountUnitDelValidator = new KDSAmountUnitDeleteValidator();
            // FBillHead binds the validator to the header entity, whose Id is the amount unit id
            // read below.
            amountUnitDelValidator.EntityKey = "FBillHead";
            e.Validators.Add(amountUnitDelValidator);
        }


        /// <summary>
        /// 报表删除操作校验器
        /// </summary>
        class KDSAmountUnitDeleteValidator : AbstractValidator
        {
            public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
            {
                ValidationErrorInfo vMessage = null;
                foreach (ExtendedDataEntity obj in dataEntities)
                {
                    //Get金额单位ID
                    var fieldName = "Id";
                    // Convert.ToInt64 turns the stored Id into the long used in the query.
                    long fieldValue = Convert.ToInt64(obj[fieldName]);

                    var rptAmountUnit = GetRptAmountUnit(ctx, fieldValue);
                    if (rptAmountUnit != null
                        && rptAmountUnit.Count() > 0)
                    {
                        var sb = new StringBuilder();
                        // Only the first matching row is used; every row is joined to the same
                        // unit, so its FNumber is the same whichever report is first.
                        var rptAmountUnitRow = rptAmountUnit[0];
                        if (rptAmountUnitRow != null)
                        {
                            // The message places the quoted FNumber between two localized
                            // fragments.
                            sb.AppendLine(string.Format(ResManager.LoadKDString("编码为", "002006030013567", SubSystemType.KDS) + " \"{0}\" " + ResManager.LoadKDString("的金额单位已经被使用,不允许删除。", "002006030013585", SubSystemType.KDS), rptAmountUnitRow["FNumber"]));

                            vMessage = new ValidationErrorInfo(
                                    obj.DataEntity["Number"].ToString(),
                                    obj.DataEntity["Id"].ToString(),
                                    obj.DataEntityIndex, obj.RowIndex, obj.DataEntity["Id"].ToString(),
                                   sb.ToString(),
                                   ResManager.LoadKDString("删除校验失败", "002006030013573", SubSystemType.KDS)
                                   , ErrorLevel.Error);

                            // The error-level entry is keyed to the entity's Number and Id and
                            // titled as a delete check failure.
                            validateContext.AddError(obj, vMessage);
                        }
                        continue;
                    }

                }
            }

            /// <summary>
            /// 查找是否有报表使用该金额单位
            /// </summary>
            /// <param name="ctx"></param>
            /// <param name="unitId"></param>
            /// <returns></returns>
            private DynamicObjectCollection GetRptAmountUnit(Context ctx, long unitId)
            {
                var sb = new StringBuilder();
                sb.AppendLine(" Select tkr.FCurrUnitID,tba.FNumber From t_Kds_Rpt tkr ");
                sb.AppendFormat(" Inner Join t_bd_Amountunit tba On tkr.FCurrUnitID = tba.FID ");
                // The inner join returns only reports whose unit still exists in t_bd_Amountunit,
                // and FCurrUnitID > 0 excludes reports with no unit set; the id is a long, so it
                // is formatted directly as a number.
                sb.AppendFormat(" Where tkr.FCurrUnitID > 0 And tkr.FCurrUnitID = {0}",unitId);

                // No parameters are passed and the whole statement runs as text; an empty
                // collection means the unit is free to delete.
                return DBUtils.ExecuteDynamicObject(ctx, sb.ToString(),null, null, CommandType.Text);
            }
        }
    }
}
