/*
 * Blocks stopping or deleting an integration bill setting when its bill already appears in
 * T_BAS_BillMap. The operation plugin registers StopValidator on the header entity and asks for
 * FBill to be loaded. The validator sends all bill ids to the database in one query and adds one
 * warning per bill found, worded for delete or for stop depending on the operation.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;


namespace Kingdee.BOS.App.ServicePlugIn.Organization
{
    [Description("复制单据启动状态变更"),HotUpdate]
    public class StopIntegrateBillStartServicePlugin : AbstractOperationServicePlugIn
    {
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            StopValidator validator = new StopValidator();
            // The validator is bound to the header entity, FBillHead, so it sees one entry per
            // header row.
            validator.EntityKey = "FBillHead";
            e.Validators.Add(validator);
            base.OnAddValidators(e);
        }

        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            e.FieldKeys.Add("FBill");
            base.OnPreparePropertys(e);
        }
    }
    public class StopValidator : AbstractValidator
    {
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            List<string> ids = new List<string>();
            Dictionary<string, ExtendedDataEntity> idMap = new Dictionary<string, ExtendedDataEntity>();
            foreach (ExtendedDataEntity data in dataEntities)
            {
                string id = data["Bill_Id"] as string;
                ids.Add(id);
                // Each bill id must be unique in the batch, since Dictionary.Add throws on a
                // repeated key; the map lets each database hit be traced back to its row.
                idMap.Add(id, data);
            }
            // All ids go in as one table-typed parameter that fn_StrSplit turns into rows, so the
            // check is a single query however many rows are validated.
            string sql = "select distinct FBILL from T_BAS_BillMap WHERE EXISTS (SELECT 1 FROM TABLE(fn_StrSplit(@IDS,',',2)) B WHERE B.FID=T_BAS_BillMap.FBILL)";
            List<string> dbIds = new List<string>();
            using (IDataReader reader = DBUtils.ExecuteReader(this.Context, sql, new List<SqlParam>
            {
                new SqlParam("@IDS", KDDbType.Udt, ids.ToArray())
            }))
            {
                while (reader.Read())
                {
                    string id = reader[0] as string;
                    dbIds.Add(id);
                    // Every returned FBILL matched one of the ids sent, so it is a key in idMap.
                    ExtendedDataEntity data = idMap[id];
                    string formName = (data["Bill"] as DynamicObject)["Name"] as string;
                    string rowId = data["Id"].ToString();
                    string errorInfo = string.Empty;
                    // 复制产生单据，不能直接物理删除
                    if (validateContext.OperationNumber == "Delete")
                    {
                        // The Delete operation gets the cannot-delete text; every other operation
                        // gets the cannot-stop text, each prefixed with the bill's name.
                        errorInfo = formName + ResManager.LoadKDString("对应的集成单据已经被使用，不能删除！", "002006030028383", SubSystemType.BOS);
                    }
                    else
                    {
                        errorInfo = formName + ResManager.LoadKDString("对应的集成单据已经被使用，不能停用！", "002006030028320", SubSystemType.BOS);
                    }
                    // The row id is used both as the error's key and as its row position, and the
                    // error is raised at the SimpleWarning level.
                    validateContext.AddError(data.DataEntity, new ValidationErrorInfo(
                      "",
                       rowId,
                       0,
                       0,
                       rowId,
                     errorInfo,formName
                      , ErrorLevel.SimpleWarning));
                }
            }
        }
    }
}
