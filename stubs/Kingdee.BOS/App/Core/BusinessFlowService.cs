// Stand-in for the Kingdee BOS platform: the business flow service; the flow designer's models are outside, so a save is reported.
using System;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.BusinessFlow.Extend;

namespace Kingdee.BOS.App.Core
{
    public class BusinessFlowService : IBusinessFlowService
    {
        public void SaveModel(Context ctx, BusinessflowModel model)
        {
            Console.Error.WriteLine("BusinessFlowService.SaveModel id={0} number={1} name={2} description={3} objectTypeId={4} designerXml={5} enableStatus={6} status={7}",
                model.Id, model.Number, model.Name, model.Description, model.ObjectTypeId, model.DesignerXml, model.EnableStatus, model.Status);
        }
    }
}
