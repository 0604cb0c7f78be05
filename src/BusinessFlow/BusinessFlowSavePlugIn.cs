/*
 * After the transaction, it turns each saved entity into a BusinessflowModel and hands it to
 * IBusinessFlowService.SaveModel, one call per entity, before the base hook runs. Every model is
 * written with empty designer XML, Enable status and Draft status, whatever the entity held.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.BusinessFlow.Extend;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.ServicePlugIn.BusinessFlow
{
    /// <summary>
    /// 业务运营流程保存插件
    /// </summary>
    public class BusinessFlowSavePlugIn : AbstractOperationServicePlugIn
    {
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            this.SaveXML(e.DataEntitys);
            base.EndOperationTransaction(e);
        }

        private void SaveXML(DynamicObject[] dataEntitys)
        {
            IBusinessFlowService service = ServiceHelper.GetService<IBusinessFlowService>();
            foreach (DynamicObject dataEntity in dataEntitys)
            {
                BusinessflowModel businessflowModel = new BusinessflowModel();
                // Id and Name use hard casts and fail on a different type. Description uses "as",
                // so a non-LocaleValue becomes null.
                businessflowModel.Id = (string)dataEntity["Id"];
                businessflowModel.Name = (LocaleValue)dataEntity["Name"];
                businessflowModel.Description = dataEntity["Description"] as LocaleValue;
                businessflowModel.Number = dataEntity["Number"].ToString();
                // Takes the first property of the referenced FObjectTypeId object by index, not by
                // name.
                businessflowModel.ObjectTypeId = ((DynamicObject)dataEntity["FObjectTypeId"])[0].ToString();
                businessflowModel.DesignerXml = "";
                businessflowModel.EnableStatus = EnableStatus.Enable;
                businessflowModel.Status = BusinessStatus.Draft;
                service.SaveModel(this.Context, businessflowModel);
            }
        }
    }
}
