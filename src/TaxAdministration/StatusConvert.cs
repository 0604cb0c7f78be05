/*
 * Registers OrgMustInputValidator on the bill head after the base validators, so the operation
 * rejects entities with an empty TaxOrgEntry collection.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;

namespace Kingdee.BOS.App.ServicePlugIn.TaxAdministration
{
    public class StatusConvert : AbstractOperationServicePlugIn
    {
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            base.OnAddValidators(e);

            OrgMustInputValidator orgMustInput = new OrgMustInputValidator();
            // Bill head key, the same one the other plugins use for their validators.
            orgMustInput.EntityKey = "FBillHead";
            e.Validators.Add(orgMustInput);
        }
    }
}
