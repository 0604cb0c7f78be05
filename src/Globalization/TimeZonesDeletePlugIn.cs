/*
 * Blocks deleting a time zone that is still in use. The delete plug-in attaches
 * TimeZonesRefValidator to the header entity. For each entity with a numeric Id, the validator
 * asks GetRefZone whether the zone is the system default, the current user's default, or some
 * user's default in the user parameter store. On a match it records an error carrying the message
 * GetRefZone produced. The user lookup and the list of all time zones are each built once per
 * validator instance and reused for every entity in the batch.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.BusinessFlow.FieldEntity;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Constant;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App;
using Kingdee.BOS.Resource;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Kingdee.BOS.Util;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.App.Data;
using System.Data;
using Kingdee.BOS.Contracts.Validation;

namespace Kingdee.BOS.App.ServicePlugIn.Globalization
{
    [Description("服务端删除操作")]
    public class TimeZonesDeletePlugIn : AbstractOperationServicePlugIn
    {
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            e.Validators.Add(new TimeZonesRefValidator() { EntityKey = "FBillHead" });
        }
    }

    public class TimeZonesRefValidator : AbstractValidator
    {
        /// <summary>
        /// Maps a time-zone id to a user whose UserTImeZone_Id parameter names that zone; when
        /// several users share a zone, the last one read replaces the earlier ones.
        /// </summary>
        Dictionary<long, User> usertimezonescache;
        List<KDTimeZone> _allTimeZones;
        /// <summary>
        /// Loaded from ITimeService on first use and kept for the validator's lifetime; it supplies
        /// the zone name and number for the per-user message.
        /// </summary>
        List<KDTimeZone> AllTimeZones 
        {
            get
            {
                if(_allTimeZones == null)
                {
                    _allTimeZones = ServiceHelper.GetService<ITimeService>().GetTimeZones(this.Context);
                }
                return _allTimeZones;
            }
        }
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            ValidationErrorInfo e = null;
            long fid = 0;
            string resMsg;
            foreach (ExtendedDataEntity entity in dataEntities)
            {
                // Entities whose Id is null or does not parse as a long are skipped without error.
                if ((entity["Id"] != null) && (long.TryParse(entity["Id"].ToString(), out fid)))
                {
                    KDTimeZone kDTimeZone = this.GetRefZone(ctx, fid, out resMsg);
                    if(kDTimeZone != null)
                    {
                        // The error is tied to the FNumber field and uses the entity Id both as
                        // the data id and as the error code.
                        e = new ValidationErrorInfo(
                                 "FNumber",                                                                         // 字段标识
                                 entity.DataEntity["Id"].ToString(),								                      // 数据id
                                 entity.DataEntityIndex,
                                 entity.RowIndex,
                                 entity.DataEntity["Id"].ToString(),							                           // 错误编码定义
                                 resMsg,                                       // 错误描述
                                 ResManager.LoadKDString("删除校验失败", "002006030013573", SubSystemType.BOS),   // 错误标题
                                 ErrorLevel.Error);
                        validateContext.AddError(entity, e);
                    }
                }
            }
        }

        /// <summary>
        /// 检查时区是否被引用(是否被用户,系统参数引用)
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="zonetid"></param>
        /// <returns></returns>
        private KDTimeZone GetRefZone(Context ctx,long zonetid, out string errmsg)
        {
            errmsg = string.Empty;
            // The checks run in a fixed order, and the first match decides the message: system
            // default, then the current user's default, then any other user's default.
            if(ctx.SystemTimeZone.Id == zonetid)
            {
                errmsg = string.Format(ResManager.LoadKDString("时区{0}[{1}]为当前系统默认时区!", "002006030021271", SubSystemType.BOS), ctx.SystemTimeZone.StandardName, ctx.SystemTimeZone.Number);
                return ctx.SystemTimeZone;
            }
            if (ctx.CurrentUserTimeZone.Id == zonetid)
            {
                errmsg = string.Format(ResManager.LoadKDString("时区{0}[{1}]为当您的默认时区!", "002006030021272", SubSystemType.BOS), ctx.CurrentUserTimeZone.StandardName, ctx.CurrentUserTimeZone.Number);
                return ctx.CurrentUserTimeZone;
            }

            if (usertimezonescache == null)
            {
                usertimezonescache = new Dictionary<long, User>();
                // Fills the cache on the first call. Every user row from t_sec_user is read, and
                // that user's time-zone parameter is then fetched with one service call per user.
                DynamicObjectCollection alluser = DBUtils.ExecuteDynamicObject(ctx, "select FUSERID, FNAME from t_sec_user",
                    User.UserType, null, CommandType.Text);
                foreach (var userobj in alluser)
                {
                    var user = (User)userobj;
                    var paramService = ServiceFactory.GetService<IUserParameterService>(ctx);
                    object timezoneIdParamValueObj = paramService.GetParamter(ctx, user.UserID, "BD_LocalizationSettings", "UserTImeZone_Id");
                    long userzoneId;
                    // Users with no parameter value, or a value that is not a long, are left out
                    // of the cache.
                    if (timezoneIdParamValueObj != null
                        && long.TryParse(timezoneIdParamValueObj.ToString(), out userzoneId))
                    {
                        usertimezonescache[userzoneId] = user;
                    }
                }
            }
            // Example: if zone 7 is set for one user, deleting zone 7 reports the zone's name and
            // number together with that user's name. A zone 8 that no user has set returns null,
            // and its delete passes.
            if (!ListUtils.IsEmpty(usertimezonescache)
                && usertimezonescache.ContainsKey(zonetid))
            {
                // The zone's name and number come from the full time-zone list, not from the user
                // cache.
                var zone = AllTimeZones.FirstOrDefault(f => f.Id == zonetid);
                errmsg = string.Format(ResManager.LoadKDString("时区{0}[{1}]为用户{2}的默认时区!", "002006030021273", SubSystemType.BOS), zone.StandardName, zone.Number, usertimezonescache[zonetid].UserName);
                return zone;
            }
            return null;
        }
    }
}
