/*
 * Stops saving a group whose parent is itself. The plug-in registers GroupIdValidator on the
 * header entity. The validator compares each entity's Id with its ParentId and adds an error on
 * FNumber for every match.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Resource;
using System.ComponentModel;

namespace Kingdee.BOS.App.ServicePlugIn.Group
{
    /// <summary>
    /// 校验分组上级分组，不能为自己
    /// </summary>
    [Description("分组父级分组检查")]
    public class GroupFieldSaveSerPlugin : AbstractOperationServicePlugIn
    {
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            base.OnAddValidators(e);
            GroupIdValidator groupField = new GroupIdValidator();
            groupField.EntityKey = "FBillHead";
            e.Validators.Add(groupField);
        }
    }

    /// <summary>
    /// 校验要求数据与保存数据不能一致
    /// </summary>
    public class GroupIdValidator : AbstractValidator
    {
        /// <summary>
        /// Both keys are compared as strings, so Id 100 with ParentId 100 fails and Id 100 with
        /// ParentId 101 passes. Only direct self-reference is caught; longer parent chains are not
        /// followed.
        /// </summary>
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            foreach (ExtendedDataEntity item in dataEntities)
            {
                string pk = item["Id"].ToString();
                string pid =  item["ParentId"].ToString() ;
                if (pk == pid)
                {
                    // The error carries the fixed code E1 and uses the group's Id as its data id.
                    Kingdee.BOS.Core.Validation.ValidationErrorInfo e = new Kingdee.BOS.Core.Validation.ValidationErrorInfo(
                         "FNumber",                                             // 字段标识
                         pk,								                      // 数据id
                         item.DataEntityIndex,
                         item.RowIndex,
                         "E1",							                           // 错误编码定义
                         ResManager.LoadKDString("当前分组的主键与上级分组主键相同，请调整数据", "00215142030043535",                                       // 错误描述
                         SubSystemType.BOS),
                         ResManager.LoadKDString("分组", "00215142030043536",   // 错误标题
                         SubSystemType.BOS),
                         Kingdee.BOS.Core.Validation.ErrorLevel.Error
                     );
                    validateContext.AddError(item, e);
                }
            }

        }
    }
}
