/*
 * After a save completes, other rows of the FIsDefault entry table lose their default flag when a
 * saved row is marked default. OnPreparePropertys makes sure the flag is loaded on the saved
 * entities.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System.ComponentModel;

namespace Kingdee.BOS.App.ServicePlugIn.Mobile
{
    /// <summary>
    /// 微信公众号设置-保存插件
    /// </summary>
    [Description("微信公众号设置-保存操作插件")]
    public class WXOfficialAccountSavePlugIn : AbstractOperationServicePlugIn
    {
        private const string FIsDefaultKey = "FIsDefault";

        /// <summary>
        /// 初始化字段属性信息列表
        /// </summary>
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            base.OnPreparePropertys(e);

            // Without this key the flag would not be loaded, and every row would be skipped by the
            // non-null check below.
            e.FieldKeys.Add(FIsDefaultKey);
        }

        /// <summary>
        /// 操作事务完成之后
        /// </summary>
        /// <param name="e"></param>
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            base.EndOperationTransaction(e);

            Field fieldIsDefault = this.BusinessInfo.GetField(FIsDefaultKey);
            // If the form has no FIsDefault field, no update runs.
            if (fieldIsDefault == null)
            {
                return;
            }
            string sql = string.Empty;
            foreach (var item in e.DataEntitys)
            {
                DynamicObjectCollection entryRows = item[fieldIsDefault.Entity.EntryName] as DynamicObjectCollection;
                if (!ListUtils.IsEmpty(entryRows))
                {
                    foreach (var entryRow in entryRows)
                    {
                        // The flag is read through ToString and bool.TryParse, so only
                        // "True"/"False" style values count, and anything else is skipped.
                        if (entryRow[fieldIsDefault.PropertyName] != null && bool.TryParse(entryRow[fieldIsDefault.PropertyName].ToString(), out bool isDefault))
                        {
                            if (isDefault)
                            {
                                // For example, if the default row has Id 5, every other row stored
                                // with '1' becomes '0', while row 5 is left unchanged.
                                sql = $"update {fieldIsDefault.Entity.TableName} set {fieldIsDefault.FieldName}='0' where {fieldIsDefault.FieldName}='1' and {fieldIsDefault.Entity.EntryPkFieldName}!={entryRow["Id"]}";
                                // This leaves only the inner loop. When several saved entities
                                // have a default row, the statement built for the last such entity
                                // replaces the earlier ones and is the one that runs.
                                break;
                            }
                        }
                    }
                }
            }
            if (!StringUtils.IsEmpty(sql))
            {
                DBUtils.Execute(this.Context, sql);
            }
        }
    }
}
