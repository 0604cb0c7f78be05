/*
 * Checks each relation row's left and right expressions and adds a warning when they are not
 * usable. If both sides are plain numbers, the row is rejected outright. Otherwise each side must
 * be a number or pass ExpressionValidator.ValidateItemExpression, and the messages for a bad left
 * side and a bad right side are joined into one.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.KDSReportEntity.Expressions;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.ServicePlugIn.KDS
{
    /// <summary>
    /// 关系表达式合法性校验器
    /// </summary>
    internal class IsRealtionExpressionValidValidator : AbstractValidator
    {
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            foreach (ExtendedDataEntity obj in dataEntities)
            {
                var errorMessage = string.Empty;
                var leftExpress = obj["LExpress"].ToString();
                var rightExpress = obj["RExpress"].ToString();
                decimal number;
                // Both sides must parse as decimals for this branch, e.g. "1" and "2.5"; "1"
                // paired with an Item formula goes on to the per-side check instead.
                if (decimal.TryParse(leftExpress, out number) && decimal.TryParse(rightExpress, out number))
                {
                    errorMessage = ResManager.LoadKDString("左表达式和右表达式不能同时为数值，至少一个表达式为合法的Item公式。", "002006030013576", SubSystemType.KDS);
                }
                else
                {
                    bool isLeftValid = IsValidItemExpression(leftExpress);
                    bool isRightValid = IsValidItemExpression(rightExpress);
                    if (!isLeftValid)
                    {
                        errorMessage = string.Format(ResManager.LoadKDString("左表达式：{0}不合法\n", "002006030013579", SubSystemType.KDS), leftExpress);
                    }
                    if (!isRightValid)
                    {
                        // The right-side template takes the current message as its first argument,
                        // so when both sides fail the left message comes first, and it already
                        // ends with a newline.
                        errorMessage = string.Format(ResManager.LoadKDString("{0}右表达式：{1}不合法", "002006030013582", SubSystemType.KDS), errorMessage, rightExpress);
                    }
                }

                // An empty message means the row passed.
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    // The warning is identified by the entity's Number and Id and by the row's
                    // Number.
                    var vMessage = new ValidationErrorInfo(
                            obj.DataEntity["Number"].ToString(),
                            obj.DataEntity["Id"].ToString(),
                            obj.DataEntityIndex, obj.RowIndex, obj.DataEntity["Id"].ToString(),
                            errorMessage,
                            obj["Number"].ToString(),
                            ErrorLevel.Warning);

                    validateContext.AddError(obj.DataEntity, vMessage);
                }
            }
        }

        /// <summary>
        /// 数值或合法的Item公式均视为合法表达式
        /// </summary>
        /// <param name="strExpress"></param>
        /// <returns></returns>
        private bool IsValidItemExpression(string strExpress)
        {
            decimal number;
            // A number alone counts as valid here; the both-numeric case is caught before this is
            // called.
            if (decimal.TryParse(strExpress, out number))
            {
                return true;
            }
            return ExpressionValidator.ValidateItemExpression(strExpress);
        }
    }
}
