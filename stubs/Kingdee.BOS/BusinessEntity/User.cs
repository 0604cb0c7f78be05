// Stand-in for the Kingdee BOS platform: a user (a row of T_SEC_USER) as a business entity.
using System;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.BusinessEntity
{
    public class User
    {
        private static DynamicObjectType _userType;

        private readonly DynamicObject _dataEntity;

        private User(DynamicObject dataEntity)
        {
            _dataEntity = dataEntity;
        }

        /// <summary>the type of a user row: FUSERID and FNAME</summary>
        public static DynamicObjectType UserType
        {
            get
            {
                if (_userType == null)
                {
                    DynamicObjectType type = new DynamicObjectType("User", "T_SEC_USER");
                    type.PrimaryKey = type.RegisterProperty("UserID", "FUSERID");
                    type.RegisterProperty("UserName", "FNAME");
                    _userType = type;
                }
                return _userType;
            }
        }

        public long UserID
        {
            get { return Convert.ToInt64(_dataEntity["UserID"]); }
        }

        public string UserName
        {
            get { return Convert.ToString(_dataEntity["UserName"]); }
        }

        public static explicit operator User(DynamicObject dataEntity)
        {
            return new User(dataEntity);
        }
    }
}
