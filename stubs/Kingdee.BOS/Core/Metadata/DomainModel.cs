// Stand-in for the Kingdee BOS platform: a domain model of the metadata, its reader, and the binder of its forms' metadata.
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Serialization;

namespace Kingdee.BOS.Core.Metadata
{
    /// <summary>a row of T_META_DOMAINMODEL</summary>
    public class DomainModel
    {
        public int Id { get; set; }

        /// <summary>the full name of the model's metadata service plug-in; empty where it has none</summary>
        public string MetadataServiceClass { get; set; }
    }

    /// <summary>the binder of a domain model: the serializer names the model in its output</summary>
    public class DomainModleDcxmlBinder : DcxmlBinder
    {
        public DomainModleDcxmlBinder(DomainModel domainModel)
        {
            DomainModelId = domainModel.Id;
        }
    }
}

namespace Kingdee.BOS.App.Core
{
    public class DomainModelReader
    {
        private readonly Context _ctx;

        public DomainModelReader(Context ctx)
        {
            _ctx = ctx;
        }

        /// <summary>the domain model with this id, null where there is none</summary>
        public DomainModel GetDomainModel(int id)
        {
            DataTable rows = DBUtils.ExecuteDataSet(_ctx, "SELECT FID, FMETADATASERVICECLASS FROM T_META_DOMAINMODEL WHERE FID = @id",
                new List<SqlParam> { new SqlParam("@id", DbType.Int32, id) }).Tables[0];
            return rows.Rows.Count == 0 ? null : new DomainModel { Id = id, MetadataServiceClass = System.Convert.ToString(rows.Rows[0]["FMETADATASERVICECLASS"]) };
        }
    }
}
