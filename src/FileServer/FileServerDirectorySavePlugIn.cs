/*
 * After the save transaction ends, checks the first saved file-server directory. If it is marked
 * default, the code sets FIsDefault to '0' on every other row of T_BAS_FileServerDirinfo, so this
 * directory is the one left marked default.
 */
using System;
using System.ComponentModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm.DataEntity;
namespace Kingdee.BOS.App.ServicePlugIn.FileServer
{
    [Description("文件服务目录设置保存操作服务插件")]
    public class FileServerDirectorySavePlugIn : AbstractOperationServicePlugIn
    {
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {

            //更新 
            if (Convert.ToBoolean(e.DataEntitys[0]["IsDefault"]))
            {
                string sql = string.Format("Update {0} SET FIsDefault='0' where FFileServerDirID<>@FFileServerDirID ", "T_BAS_FileServerDirinfo");
                // The current directory's Id is bound as a parameter; the table name is a fixed
                // constant.
                SqlParam sqlParam = new SqlParam("@FFileServerDirID", KDDbType.AnsiString, e.DataEntitys[0]["Id"]);

                DBUtils.Execute(Context, sql, sqlParam);

                
            }
        }

    }
}
