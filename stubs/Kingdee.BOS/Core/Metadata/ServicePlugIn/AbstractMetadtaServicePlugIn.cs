// Stand-in for the Kingdee BOS platform: the metadata service plug-in of a domain model.
using Kingdee.BOS.Serialization;

namespace Kingdee.BOS.Core.Metadata.ServicePlugIn
{
    public abstract class AbstractMetadtaServicePlugIn
    {
        protected AbstractMetadtaServicePlugIn(Context ctx, DomainModel domainModel)
        {
            Context = ctx;
            DomainModel = domainModel;
        }

        public Context Context { get; }

        public DomainModel DomainModel { get; }

        /// <summary>the binder that the model's metadata is serialized with; null: the model's default</summary>
        public virtual DcxmlBinder CreateDcxmlBinder()
        {
            return null;
        }
    }
}
