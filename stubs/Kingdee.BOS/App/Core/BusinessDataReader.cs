// Stand-in for the Kingdee BOS platform: reads and writes business data through the form descriptions (the view and save services).
using System;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core
{
    public class BusinessDataReader : IDisposable
    {
        private readonly Context _ctx;

        public BusinessDataReader(Context ctx)
        {
            _ctx = ctx;
        }

        /// <summary>the rows with these keys, with their entries</summary>
        public DynamicObject[] Load(object[] pkArray, DynamicObjectType type, bool loadReferenceData = true)
        {
            return ServiceHelper.GetService<IViewService>().Load(_ctx, pkArray, type);
        }

        public void Dispose()
        {
        }
    }

    public class BusinessDataWriter : IDisposable
    {
        private readonly Context _ctx;

        public BusinessDataWriter(Context ctx)
        {
            _ctx = ctx;
        }

        public void Save(DynamicObject[] dataEntities, OperateOption option)
        {
            ServiceHelper.GetService<ISaveService>().Save(_ctx, dataEntities);
        }

        public void Dispose()
        {
        }
    }
}
