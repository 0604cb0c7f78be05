/*
 * Adds one extra validator, IsRealtionExpressionValidValidator, to this save operation, on the
 * FBillHead entity, after the base validators are registered.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;

namespace Kingdee.BOS.App.ServicePlugIn.KDS
{
    public class KDSRptItemRelationSavePlugIn : AbstractOperationServicePlugIn
    {
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            base.OnAddValidators(e);
            AbstractValidator validator = new IsRealtionExpressionValidValidator();
            // The validator is bound to the header entity, so it sees each saved bill once.
            validator.EntityKey = "FBillHead";
            e.Validators.Add(validator);
        }
    }
}
