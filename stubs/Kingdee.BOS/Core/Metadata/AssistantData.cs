// Stand-in for the Kingdee BOS platform: the assistant data form (db/forms/BOS_ASSISTANTDATA_DETAIL.json).
using Kingdee.BOS.App.Core;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata
{
    public static class AssistantData
    {
        public const string FormId = "BOS_ASSISTANTDATA_DETAIL";

        private static DynamicObjectType _assistantDataType;

        /// <summary>the type of an assistant data value, from its form description</summary>
        public static DynamicObjectType AssistantDataType
        {
            get
            {
                if (_assistantDataType == null)
                {
                    _assistantDataType = new MetaDataService().Load(null, FormId).BusinessInfo.GetDynamicObjectType();
                }
                return _assistantDataType;
            }
        }
    }
}
