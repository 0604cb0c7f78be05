/*
 * Abstract report-data strategy that carries an org, user and object id; callers run Operation,
 * which simply returns the SQL built by the subclass's GetRptSql.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.ServicePlugIn.Permission
{
	public abstract class BaseDataStrategy
	{
		public long orgId
		{
			get;
			set;
		}

		public long userId
		{
			get;
			set;
		}

		public string objectId
		{
			get;
			set;
		}

		public SqlObject Operation(Context ctx)
		{
			return this.GetRptSql(ctx);
		}

		/// <summary>
		/// Each subclass supplies the SQL object for the report, using the org, user and object ids
		/// set on the instance.
		/// </summary>
		public abstract SqlObject GetRptSql(Context ctx);
	}
}
