/*
 * Before an operation's transaction starts, each data entity gets the model type of its referenced
 * object type copied onto it, and, when that object type has an Id, its business metadata is
 * loaded and serialized into the entity's FObjectXml field. The metadata service plug-in is
 * created by reflection from domain model 1400's MetadataServiceClass. It is kept in _plugIn so
 * that CreateDcxmlBinder can ask it for a binder, which makes that method depend on
 * BeginOperationTransaction running first.
 */
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Metadata.ServicePlugIn;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Serialization;
using Kingdee.BOS.Util;
using System;
using System.Reflection;

namespace Kingdee.BOS.App.ServicePlugIn.Mobile
{
    public class MobTmpEditService: AbstractOperationServicePlugIn
    {
        /// <summary>
        /// Assigned in BeginOperationTransaction only when the service type resolves, and read by
        /// CreateDcxmlBinder.
        /// </summary>
        private AbstractMetadtaServicePlugIn _plugIn = null;
        /// <summary>
        /// 操作事务之前
        /// </summary>
        /// <param name="e"></param>
        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            string objXml = string.Empty;
            DomainModelReader reader = new DomainModelReader(base.Context);
            DomainModel domainModel = reader.GetDomainModel(1400);
            Type pluginHandler = TypesContainer.GetOrRegister(domainModel.MetadataServiceClass);
            if (pluginHandler != null)
            {
                // The type is built with the (Context, DomainModel) constructor, receiving the
                // current context and the loaded domain model.
                ConstructorInfo constructor = pluginHandler.GetConstructor(new Type[] { typeof(Context), typeof(DomainModel) });
                _plugIn = (AbstractMetadtaServicePlugIn)constructor.Invoke(new object[] { base.Context, domainModel });
            }
            foreach (DynamicObject dataEntity in e.DataEntitys)
            {
                DynamicObject model = (DynamicObject)dataEntity["FObjectTypeId"];
                // The model type is copied for every entity, whether or not an Id follows.
                dataEntity["FModelTypeId"] = model["ModelTypeId"];
                string mId = (string)model["Id"];
                // Null, empty or whitespace Ids skip serialization, so FObjectXml keeps whatever
                // value it already had.
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(mId))
                {
                    AbstractBusinessMetadata metadata = ServiceHelper.GetService<IMetaDataService>().Load(this.Context, mId, true);
                    // A new binder and serializer are made for each entity whose metadata is
                    // serialized.
                    DcxmlBinder binder = CreateDcxmlBinder(domainModel);
                    DcxmlSerializer serializer = new DcxmlSerializer(binder);

                    objXml = serializer.SerializeToString(metadata, null);
                    dataEntity["FObjectXml"] = objXml;
                }
            }
            base.BeginOperationTransaction(e);
        }
        private DcxmlBinder CreateDcxmlBinder(DomainModel domainModel)
        {
            DcxmlBinder binder = null;
            if (_plugIn != null)
            {
                binder = _plugIn.CreateDcxmlBinder();
            }
            // This fallback is used when no plug-in was created or its CreateDcxmlBinder returned
            // null.
            if (binder == null)
            {
                //默认为元数据中的Binder
                binder = new DomainModleDcxmlBinder(domainModel);
            }
            return binder;
        }
    }
}
