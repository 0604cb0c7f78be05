/*
 * Process-wide singleton that hands out BaseDataStrategy instances by form key. It caches each
 * instance in a synchronized hashtable, so later calls with the same key return the same shared
 * object rather than a new one.
 */
using System;
using System.Collections;
using Kingdee.BOS.Util;
using Kingdee.BOS;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.ServicePlugIn.Permission
{
	public class ComFactory
	{
		private static ComFactory instance = new ComFactory();

		private Hashtable hashtable = Hashtable.Synchronized(new Hashtable());

		private ComFactory()
		{
		}

		public static ComFactory GetInstance()
		{
			return ComFactory.instance;
		}

		public BaseDataStrategy GetComObj(string key)
		{
			// A cached strategy is returned as is, so any org, user or object id set on it by an
			// earlier caller is still present.
			if (this.hashtable.ContainsKey(key))
			{
				return (BaseDataStrategy)this.hashtable[key];
			}
			BaseDataStrategy baseDataStrategy;
			// The four listed keys and every other key both get a new CommBDStrategy, so today the
			// key only decides which cache slot is used.
			if (key.Equals("BD_Customer") || key.Equals("BD_Supplier") || key.Equals("BD_MATERIAL") || key.Equals("BD_STOCK"))
			{
				baseDataStrategy = new CommBDStrategy();
				this.hashtable[key] = baseDataStrategy;
				return baseDataStrategy;
			}
			baseDataStrategy = new CommBDStrategy();
			this.hashtable[key] = baseDataStrategy;
			return baseDataStrategy;
		}
	}
}
