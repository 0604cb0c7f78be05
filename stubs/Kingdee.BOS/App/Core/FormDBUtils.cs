// Stand-in for the Kingdee BOS platform: the version stamps that make the platform reload a form's metadata.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core
{
    public static class FormDBUtils
    {
        public static void UpdateFormTypeVersion(List<string> formIds, Context ctx)
        {
            UpdateFormTypeVersion(formIds.ToArray(), ctx);
        }

        /// <summary>gives the forms (T_META_OBJECTTYPE) a new version, so that their cached metadata is reloaded</summary>
        public static void UpdateFormTypeVersion(string[] formIds, Context ctx)
        {
            UpdateFormTypeVersion(formIds, ctx, 0, "T_META_OBJECTTYPE");
        }

        /// <summary>gives the models with these ids in the model type's table a new version</summary>
        public static void UpdateFormTypeVersion(string[] ids, Context ctx, int modelTypeId, string tableName)
        {
            List<SqlParam> parameters = ids.Select((id, i) => new SqlParam("@id" + i, DbType.String, id)).ToList();
            parameters.Add(new SqlParam("@version", DbType.String, DateTime.Now.Ticks.ToString()));
            DBUtils.Execute(ctx, string.Format("UPDATE {0} SET FVERSION = @version WHERE FID IN ({1})", tableName,
                string.Join(",", parameters.Take(ids.Length).Select(p => p.Name))), parameters);
        }
    }
}
