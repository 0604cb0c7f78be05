/*
 * After the save transaction completes, removes the cache entry for the first saved file-server
 * address record, keyed by its primary key. Later cache reads then do not return the values held
 * before the save.
 */
using System.ComponentModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.ServicePlugIn.FileServer
{
    [Description("文件服务器地址保存插件")]
    public class FileServerUrlSavePlugIn : Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractOperationServicePlugIn
    {
        public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
            UpdateMetadataVersion(Context, e.DataEntitys[0]);           
        }
        private void UpdateMetadataVersion(Kingdee.BOS.Context ctx, DynamicObject data)
        {
            //更新缓存:
            DataEntityCacheManager dataEntityCacheManager = new DataEntityCacheManager(Context, BusinessInfo.GetDynamicObjectType());
            dataEntityCacheManager.RemoveCacheByPrimaryKey(data["Id"]);
        }
    }
}
