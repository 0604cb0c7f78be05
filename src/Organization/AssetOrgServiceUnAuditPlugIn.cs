/*
 * Organization operation plug-in that blocks audited, non-forbidden organizations carrying
 * function code "108" when the organization service reports that asset cards already exist under
 * them. OnPreparePropertys loads the function and name fields, which the nested validator then
 * reads from each record.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.DataEntity;
using Kingdee.BOS.Core.UI;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.ServiceFacade.KDService;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.ServicePlugIn.Organization
{
    /// <summary>
    /// 资产组织职能的组织机构-审核
    /// </summary>
    [Description("资产组织职能的组织机构-审核")]
    public class AssetOrgServiceUnAuditPlugIn : AbstractOperationServicePlugIn
    {
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            // FOrgFunctions and FName must be loaded, or the validator's reads of OrgFunctions and
            // Name have no data.
            e.FieldKeys.Add("FOrgFunctions");
            e.FieldKeys.Add("FName");
        }

        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            e.Validators.Add(new UnAuditOrForbidValidator() { EntityKey = "FBillHead" });
        }

        private class UnAuditOrForbidValidator : AbstractValidator
        {
            public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
            {
                // Only records with DocumentStatus "C" and ForbidStatus "A" (case-insensitive) are
                // examined; all others pass without a check.
                ExtendedDataEntity[] validDataObjs = dataEntities.Where(obj => obj["DocumentStatus"].ToString().Equals("C", StringComparison.OrdinalIgnoreCase) &&
                obj["ForbidStatus"].ToString().Equals("A", StringComparison.OrdinalIgnoreCase)).ToArray();
                IOrganizationService orgService = new OrganizationService();
                foreach (var dataObj in validDataObjs)
                {
                    // The function list is tested as a substring for "108". The asset lookup runs
                    // only when that test succeeds, so other organizations cost no service call.
                    if (dataObj["OrgFunctions"].ToString().Contains("108") && orgService.IsExistAssets(this.Context,Convert.ToInt64(dataObj["Id"])))
                    {
                        // The message shows the organization name, NUMBER serves as the summary,
                        // and the error is fatal for that record.
                        validateContext.AddError(dataObj.DataEntity, new ValidationErrorInfo(dataObj.DataEntity["Id"].ToString(), dataObj.DataEntity["Id"].ToString(), dataObj.DataEntityIndex, dataObj.RowIndex,
                            dataObj.DataEntity["Id"].ToString(), string.Format(ResManager.LoadKDString("{0}组织下已存在资产卡片，请先变更卡片资产组织！", "002006030013624", SubSystemType.BOS), dataObj["Name"]), dataObj.DataEntity["NUMBER"].ToString(), ErrorLevel.SysFatalError));
                    }
                }
            }
        }

    
    }
}
