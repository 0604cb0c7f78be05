/*
 * Makes the selected theme solutions the global default. The flag is first set on the entities
 * inside the transaction. After the transaction, one batch clears the flag on every solution, sets
 * it on the selected ids, and deletes each user's saved CurrentKDTheme parameter, so the selection
 * applies to everyone.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.ServicePlugIn.MainConsole
{
    /// <summary>
    /// 主题方案-默认服务端插件
    /// </summary>
    [HotUpdate]
    [System.ComponentModel.Description("主题方案-设置默认主题操作插件")]
    public class ThemeSolutionSetDefaultService : AbstractOperationServicePlugIn
    {
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            base.OnPreparePropertys(e);
            // Loads FISGobalUse so the assignment in BeginOperationTransaction has a field to
            // write.
            e.FieldKeys.Add("FISGobalUse");
        }
        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            base.BeginOperationTransaction(e);
            foreach (var dataobj in e.DataEntitys)
            {
                dataobj["FISGobalUse"] = true;
            }
        }

        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            base.EndOperationTransaction(e);
            var themeIds = new List<int>();
            foreach (var dataobj in e.DataEntitys)
            {
                themeIds.Add(ObjectUtils.Object2Int(dataobj["Id"]));
            }

            if (themeIds.Count > 0)
            {
                var strSql = new List<string>();
                // Clearing every row must come before the next statement, which then leaves only
                // the selected ids flagged.
                strSql.Add(string.Format("UPDATE T_BAS_THEMESOLUTION SET FISGOBALUSE='0' ;", string.Join(",", themeIds)));

                // Ids 3 and 7 give FID IN (3,7).
                strSql.Add(string.Format("UPDATE T_BAS_THEMESOLUTION SET FISGOBALUSE='1' WHERE FID IN ({0});", string.Join(",", themeIds)));

                //顺便清除掉用户参数表中，个人设置的主题方案。
                strSql.Add(string.Format("DELETE from T_BAS_USERPARAMETER where FKEY like '%CurrentKDTheme'"));
                // The statements run in list order.
                DBUtils.ExecuteBatch(Context, strSql, strSql.Count);
            }
        }
    }
}
