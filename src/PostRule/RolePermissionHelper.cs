/*
 * Keeps each user's comma-separated FAppGroup field in line with the license application groups
 * tied to a role, in three cases: groups added, groups removed, or both. Each method loads the
 * users linked to the role through IStaffPostAboutService and edits the loaded SEC_User objects in
 * memory, collecting the changed ones. When the integration config has IsAutoSetGroup set, it then
 * saves all collected objects in one Save call. Each outcome is written through
 * PostRoleMapHelper.SaveUpdateLog and returned in a ResultInfo. Removals first check the user's
 * other roles, so a group still granted elsewhere is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.ServicePlugIn.PostRule
{
    /// <summary>
    /// All members are static. Each method runs on its own and keeps its state in local lists, so
    /// the methods can be called in any order.
    /// </summary>
    public static class RolePermissionHelper
    {
        /// <summary>
        /// Localized status texts for success and failure, loaded once when the type is initialized
        /// and passed as the status argument of SaveUpdateLog.
        /// </summary>
        static string _successMsg = ResManager.LoadKDString("成功", "00215142030035700", SubSystemType.BOS, new object[0]);
        static string _errMsg = ResManager.LoadKDString("失败", "00215142030035689", SubSystemType.BOS, new object[0]);

        /// <summary>
        /// Action label used for every log entry that AddRolePremissionMap writes.
        /// </summary>
        static string _AddRolePermission = ResManager.LoadKDString("添加角色许可", "00215142030035704", SubSystemType.BOS, new object[0]);
        /// <summary>
        /// Format strings with one {0} placeholder for a role ID and a user ID. They fill the
        /// target argument of the log calls.
        /// </summary>
        static string _RoleId = ResManager.LoadKDString("角色ID:{0}", "00215142030035695", SubSystemType.BOS, new object[0]);
        static string _userId = ResManager.LoadKDString("用户ID:{0}", "00215142030035697", SubSystemType.BOS, new object[0]);

        /// <summary>
        /// Action label for the log entries of DelRolePermissionMap. UpdateRolePermissionMap loads
        /// its own label inline instead.
        /// </summary>
        static string _delRolePermission = ResManager.LoadKDString("删除角色许可", "00215142030035687", SubSystemType.BOS, new object[0]);

        /// <summary>
        /// Merges groupApps into the FAppGroup of every user linked to roleId. An exception
        /// anywhere is caught and logged, and the remaining users are skipped. Since saving comes
        /// after the loop, nothing is saved in that case.
        /// </summary>
        public static ResultInfo AddRolePremissionMap(Context ctx, long roleId, List<string> groupApps)
        {
            var result = new ResultInfo(string.Empty);
            try
            {
                // Returns the IDs of the users linked to the role. Every later step iterates over
                // this result.
                var userInfoLinkResult = ServiceFactory.GetService<IStaffPostAboutService>(ctx).GetUserInfoByRoleId(ctx, roleId);
                // If the users can't be resolved, the method logs a failure and returns at once,
                // with no user touched.
                if (!userInfoLinkResult.Successful)
                {
                    result.Successful = false;
                    result.Message = userInfoLinkResult.Message;
                    PostRoleMapHelper.SaveUpdateLog(ctx, _AddRolePermission, string.Format(_RoleId, roleId), _errMsg, string.Format(ResManager.LoadKDString("通过角色ID获取用户失败 RoleId:{0} \r\n{1}", "00215142030035696", SubSystemType.BOS, new object[0]), roleId, userInfoLinkResult.Message));
                    return result;
                }

                // Collects only the user objects whose FAppGroup changed. This list is the batch
                // handed to Save.
                List<DynamicObject> ourUsers = new List<DynamicObject>();

                foreach (var userid in userInfoLinkResult.Result)
                {
                    // Reads the user record straight from the SEC_User form, with a header filter
                    // that matches FUSERID to the current ID.
                    var userInfos = ServiceFactory.GetViewService(ctx).Load(ctx, "SEC_User", null, OQLFilter.CreateHeadEntityFilter(string.Format("FUSERID='{0}'  ", userid)));
                    // A missing user is logged with the success status, and only result.Message is
                    // overwritten. Successful is not changed here, and the loop goes on with the
                    // next ID.
                    if (userInfos == null || userInfos.Count() == 0)
                    {
                        result.Message = ResManager.LoadKDString("没有找到对应的用户", "00215142000015531", SubSystemType.BOS, new object[0]);
                        PostRoleMapHelper.SaveUpdateLog(ctx, _AddRolePermission, string.Format(_userId, userid), _successMsg, ResManager.LoadKDString("通过用户ID未获取到对应用户信息", "00215142030035706", SubSystemType.BOS, new object[0]));
                    }
                    else
                    {
                        // This log entry is written for every user found, with an empty status,
                        // before it is known whether anything changes.
                        PostRoleMapHelper.SaveUpdateLog(ctx, _AddRolePermission, string.Format(_userId, userid), string.Empty, string.Format(ResManager.LoadKDString("修改用户【{0}】信息", "00215142030035688", SubSystemType.BOS, new object[0]), ObjectUtils.GetString(userInfos[0]["NAME"])));
                        //找出原有权限的应用分组


                        var appGroupList = ObjectUtils.GetString(userInfos[0]["FAppGroup"]).Split(',').ToList();

                        // If any requested group is missing, the whole groupApps list is appended
                        // once and the loop breaks. Distinct then removes the duplicates. For
                        // example, with existing "A,B" and groupApps [B,C], C is missing, the list
                        // becomes A,B,B,C and is stored as A,B,C.
                        bool needUpdate = false;
                        foreach (var addGroup in groupApps)
                        {
                            if (!appGroupList.Contains(addGroup))
                            {
                                appGroupList.AddRange(groupApps);
                                needUpdate = true;
                                break;
                            }
                        }
                        if (needUpdate)
                        {
                            // Distinct runs only on the update path. If every group is already
                            // present, the stored value is left exactly as it was.
                            appGroupList = appGroupList.Distinct().ToList();
                            userInfos[0]["FAppGroup"] = ListUtils.JoinEx(appGroupList, ",");
                            ourUsers.Add(userInfos[0]);
                        }

                    
                    }


                }

                // The config is read only after all users are processed. With IsAutoSetGroup off,
                // the edited objects are never saved and the changes are dropped.
                var config = ServiceFactory.GetService<IStaffPostAboutService>(ctx).GetPostRoleIntegrationConfig(ctx);
                // This else branch also runs when users did change but IsAutoSetGroup is off. It
                // logs the same "no linked users need resaving" text in both cases.
                if (ourUsers.Count > 0 && config.IsAutoSetGroup)
                {
                    var formMetadata = ServiceFactory.GetMetaDataService(ctx).Load(ctx, "SEC_User") as FormMetadata;
                    var saveResult = ServiceFactory.GetSaveService(ctx).Save(ctx, formMetadata.BusinessInfo, ourUsers.ToArray());
                    if (!saveResult.IsSuccess)
                    {
                        // Builds the failure message by joining each validation error's text, each
                        // one followed by a CRLF line break.
                        var errorstring = string.Empty;
                        foreach (var err in saveResult.ValidationErrors)
                        {
                            errorstring += string.Format("{0}\r\n", err.Message);
                        }
                        result.Successful = false;
                        result.Message = errorstring;
                        PostRoleMapHelper.SaveUpdateLog(ctx, _AddRolePermission, string.Format(_RoleId, roleId), _errMsg, string.Format(ResManager.LoadKDString("添加对应用户许可分组信息失败:{0}", "00215142030035707", SubSystemType.BOS, new object[0]), result.Message));
                    }
                    else {
                        PostRoleMapHelper.SaveUpdateLog(ctx, _AddRolePermission, string.Format(_RoleId, roleId), _successMsg, string.Format(ResManager.LoadKDString("批量保存用户成功", "00215142030035708", SubSystemType.BOS, new object[0])));
                    }
                }
                else {
                    // This is the success-status entry for both cases: no collected users, or
                    // auto-setting disabled.
                    PostRoleMapHelper.SaveUpdateLog(ctx, _AddRolePermission, string.Format(_RoleId, roleId), _successMsg, ResManager.LoadKDString("无关联用户需要重新保存修改", "00215142030035709", SubSystemType.BOS, new object[0]));
                }
            }
            catch (Exception ex)
            {
                // The status text here marks an exception, not a failure, and the exception
                // message becomes the result message.
                PostRoleMapHelper.SaveUpdateLog(ctx, _AddRolePermission, string.Format(_RoleId, roleId), ResManager.LoadKDString("异常", "00215142030035692", SubSystemType.BOS, new object[0]), ResManager.LoadKDString("添加角色许可映射异常:", "00215142000015536", SubSystemType.BOS, new object[0]) + ex.Message);
                result.Successful = false;
                result.Message = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Removes groupApps from every user linked to roleId, except for groups that one of the
        /// user's other roles still grants. A failure for one user sets Successful to false and
        /// overwrites Message, but the loop goes on, so later users can still be saved.
        /// </summary>
        public static ResultInfo DelRolePermissionMap(Context ctx, long roleId, List<string> groupApps)
        {
            var result = new ResultInfo(string.Empty);

            try
            {
                // Same role-to-user lookup and early return as in AddRolePremissionMap. The log
                // uses the delete action label.
                var userInfoLinkResult = ServiceFactory.GetService<IStaffPostAboutService>(ctx).GetUserInfoByRoleId(ctx, roleId);
                if (!userInfoLinkResult.Successful)
                {
                    result.Successful = false;
                    result.Message = userInfoLinkResult.Message;
                    PostRoleMapHelper.SaveUpdateLog(ctx, _delRolePermission, string.Format(_RoleId, roleId), _errMsg, string.Format(ResManager.LoadKDString("通过角色ID获取用户失败 RoleId:{0} \r\n{1}", "00215142030035696", SubSystemType.BOS, new object[0]), roleId, userInfoLinkResult.Message));
                    return result;
                }

                List<DynamicObject> ourUsers = new List<DynamicObject>();
                foreach (var userid in userInfoLinkResult.Result)
                {
                    // Gets the user's role links, so the groups granted through other roles can be
                    // worked out before anything is removed.
                    var userInfos = ServiceFactory.GetService<IStaffPostAboutService>(ctx).GetUserInfobyUserid(ctx, userid);
                    if (!userInfos.Successful)
                    {
                        result.Successful = false;
                        result.Message = userInfos.Message;
                        PostRoleMapHelper.SaveUpdateLog(ctx, _delRolePermission, string.Format(_RoleId, ObjectUtils.GetString(userid)), _errMsg, string.Format(ResManager.LoadKDString("通过用户Id获取对应用户失败:{0}", "00215142000015537", SubSystemType.BOS, new object[0]), userInfos.Message));
                    }
                    else {
                        //找他其他角色otherRoleAppGroups
                        List<long> otherRoleID = new List<long>();
                        // Flattens the RoleList of every returned entry into one list of role IDs.
                        foreach (var role in userInfos.Result)
                        {
                            foreach (var linkrole in role.RoleList)
                            {
                                otherRoleID.Add(linkrole.RoleId);
                            }
                        }
                        // Duplicates and the role being processed are dropped. What is left are
                        // the roles that would still grant groups after this one goes.
                        otherRoleID = otherRoleID.Distinct().Where(a => a != roleId).ToList();

                        // Returns the app groups of each remaining role. A failure here skips this
                        // user after logging it.
                        var appGroupResult = ServiceFactory.GetService<IStaffPostAboutService>(ctx).GetGroupAppByRoleId(ctx, otherRoleID);
                        if (!appGroupResult.Successful)
                        {
                            result.Successful = false;
                            result.Message = appGroupResult.Message;
                            PostRoleMapHelper.SaveUpdateLog(ctx, _delRolePermission, string.Format(_userId, ObjectUtils.GetString(userid)), _errMsg, string.Format(ResManager.LoadKDString("获取用户其它角色对应许可分组信息失败:{0}", "00215142030035699", SubSystemType.BOS, new object[0]), appGroupResult.Message));
                        }
                        else
                        {
                            // The union of groups from the other roles, made distinct. These are
                            // the groups that must survive the removal.
                            List<string> otherRoleAppGroups = new List<string>();
                            foreach (var roleGroup in appGroupResult.Result)
                            {

                                otherRoleAppGroups.AddRange(roleGroup.AppGroups);
                            }
                            otherRoleAppGroups = otherRoleAppGroups.Distinct().ToList();

                            List<string> delList = new List<string>();

                            // Only requested groups that no other role grants are removed. For
                            // example, groupApps [A,B] with another role granting B gives a
                            // delList of [A].
                            foreach (var checkGruop in groupApps)
                            {
                                if (!otherRoleAppGroups.Contains(checkGruop))
                                {
                                    delList.Add(checkGruop);
                                }
                     
                            }

                           
                            // The user record is loaded only when there is something to remove. A
                            // user not found in SEC_User is skipped silently.
                            if (delList.Count > 0) {
                                var userDy = ServiceFactory.GetViewService(ctx).Load(ctx, "SEC_User", null, OQLFilter.CreateHeadEntityFilter(string.Format("FUSERID='{0}'  ", userid)));
                                if (userDy != null && userDy.Count() != 0)
                                {
                                    var appGroupList = ObjectUtils.GetString(userDy[0]["FAppGroup"]).Split(',').ToList();
                                
                                    bool needUpdate = false;
                                    // List.Remove drops only the first matching entry. needUpdate
                                    // flags the user once any group was actually present.
                                    foreach(var del in delList)
                                    {
                                        if (appGroupList.Contains(del))
                                        {
                                            appGroupList.Remove(del);
                                            needUpdate = true;
                                        }

                                    }

                                    // No Distinct is applied here, unlike the add path. The rest
                                    // of the list keeps its stored order and entries.
                                    if (needUpdate) {
                                        userDy[0]["FAppGroup"] = ListUtils.JoinEx(appGroupList, ",");
                                        ourUsers.Add(userDy[0]);
                                        PostRoleMapHelper.SaveUpdateLog(ctx, _delRolePermission, ObjectUtils.GetString(userid), string.Empty, string.Format(ResManager.LoadKDString("修改用户【{0}】信息", "00215142030035688", SubSystemType.BOS, new object[0]), ObjectUtils.GetString(userDy[0]["NAME"])));
                                    }
                                }
                            
                            }
                                
                        }


                    }


                }

                // Same config gate as in the add method. However, there is no else branch, so
                // nothing is logged when no users changed or auto-setting is off.
                var config = ServiceFactory.GetService<IStaffPostAboutService>(ctx).GetPostRoleIntegrationConfig(ctx);
                if (ourUsers.Count > 0 && config.IsAutoSetGroup)
                {
                    var formMetadata = ServiceFactory.GetMetaDataService(ctx).Load(ctx, "SEC_User") as FormMetadata;
                    var saveResult = ServiceFactory.GetSaveService(ctx).Save(ctx, formMetadata.BusinessInfo, ourUsers.ToArray());
                    if (!saveResult.IsSuccess)
                    {
                        var errorstring = string.Empty;
                        foreach (var err in saveResult.ValidationErrors)
                        {
                            errorstring += string.Format("{0}\r\n", err.Message);
                        }
                        result.Successful = false;
                        result.Message = errorstring;
                        PostRoleMapHelper.SaveUpdateLog(ctx, _delRolePermission, string.Empty, _errMsg, string.Format(ResManager.LoadKDString("删除对应用户许可分组信息失败:{0}", "00215142030035690", SubSystemType.BOS, new object[0]), result.Message));
                    }
                    else {
                        PostRoleMapHelper.SaveUpdateLog(ctx, _delRolePermission, string.Empty, string.Empty, string.Format(ResManager.LoadKDString("删除对应用户许可分组成功", "00215142000015517", SubSystemType.BOS, new object[0])));
                    }
                }
            }
            catch (Exception ex)
            {
                // Same exception handling as the add method, with an empty target and the delete
                // labels.
                PostRoleMapHelper.SaveUpdateLog(ctx, _delRolePermission, string.Empty, ResManager.LoadKDString("异常", "00215142030035692", SubSystemType.BOS, new object[0]), ResManager.LoadKDString("删除角色许可映射异常:", "00215142030035693", SubSystemType.BOS, new object[0]) + ex.Message);
                result.Successful = false;
                result.Message = ex.Message;
            }

            return result;
        }


        /// <summary>
        /// Applies removals and additions in one pass per user, and saves each changed user once.
        /// The removals follow the same other-role rule as DelRolePermissionMap, and the additions
        /// follow the same append-then-Distinct rule as AddRolePremissionMap.
        /// </summary>
        public static ResultInfo UpdateRolePermissionMap(Context ctx, long roleId,List<string> delGroupApps, List<string> addGroupApps)
        {
            var result = new ResultInfo(string.Empty);

            try
            {
                // If no users can be resolved for the role, the method logs under the modify label
                // and returns before touching anything.
                var userInfoLinkResult = ServiceFactory.GetService<IStaffPostAboutService>(ctx).GetUserInfoByRoleId(ctx, roleId);
                if (!userInfoLinkResult.Successful)
                {
                    result.Successful = false;
                    result.Message = userInfoLinkResult.Message;
                    PostRoleMapHelper.SaveUpdateLog(ctx, ResManager.LoadKDString("修改角色许可映射", "00215142030035694", SubSystemType.BOS, new object[0]), string.Format(_RoleId, ObjectUtils.GetString(roleId)), _errMsg, string.Format(ResManager.LoadKDString("通过角色ID获取用户失败 RoleId:{0} \r\n{1}", "00215142030035696", SubSystemType.BOS, new object[0]), roleId, userInfoLinkResult.Message));
                    return result;
                }

                List<DynamicObject> ourUsers = new List<DynamicObject>();
                foreach (var userid in userInfoLinkResult.Result)
                {
                    // A failed user lookup marks the result as failed and keeps that user's
                    // message, then the loop moves on to the next user.
                    var userInfos = ServiceFactory.GetService<IStaffPostAboutService>(ctx).GetUserInfobyUserid(ctx, userid);
                    if (!userInfos.Successful)
                    {
                        result.Successful = false;
                        result.Message = userInfos.Message;
                        PostRoleMapHelper.SaveUpdateLog(ctx, ResManager.LoadKDString("修改角色许可映射", "00215142030035694", SubSystemType.BOS, new object[0]), string.Format(_userId, ObjectUtils.GetString(userid)), _errMsg, string.Format(ResManager.LoadKDString("通过用户Id获取对应用户失败:{0}", "00215142000015537", SubSystemType.BOS, new object[0]), userInfos.Message));
                    }
                    else
                    {
                        //找他其他角色otherRoleAppGroups
                        List<long> otherRoleID = new List<long>();
                        foreach (var role in userInfos.Result)
                        {
                            foreach (var linkrole in role.RoleList)
                            {
                                otherRoleID.Add(linkrole.RoleId);
                            }
                        }
                        // The role being changed is left out, so its own groups can't protect
                        // themselves from deletion.
                        otherRoleID = otherRoleID.Distinct().Where(a => a != roleId).ToList();

                        var appGroupResult = ServiceFactory.GetService<IStaffPostAboutService>(ctx).GetGroupAppByRoleId(ctx, otherRoleID);
                        if (!appGroupResult.Successful)
                        {
                            result.Successful = false;
                            result.Message = appGroupResult.Message;
                            PostRoleMapHelper.SaveUpdateLog(ctx, ResManager.LoadKDString("修改角色许可映射", "00215142030035694", SubSystemType.BOS, new object[0]), string.Format(_userId, ObjectUtils.GetString(userid)), _errMsg, string.Format(ResManager.LoadKDString("获取用户其它角色对应许可分组信息失败:{0}", "00215142030035699", SubSystemType.BOS, new object[0]), appGroupResult.Message));
                        }
                        else
                        {
                            List<string> otherRoleAppGroups = new List<string>();
                            foreach (var roleGroup in appGroupResult.Result)
                            {

                                otherRoleAppGroups.AddRange(roleGroup.AppGroups);
                            }
                            otherRoleAppGroups = otherRoleAppGroups.Distinct().ToList();

                            List<string> delList = new List<string>();

                            foreach (var checkGruop in delGroupApps)
                            {
                                if (!otherRoleAppGroups.Contains(checkGruop))
                                {
                                    delList.Add(checkGruop);
                                }

                            }


                            // The user is loaded when there is something to remove, or when any
                            // additions were requested at all. Whether the additions are already
                            // present is checked only later.
                            if (delList.Count > 0 || addGroupApps.Count>0)
                            {
                                var userDy = ServiceFactory.GetViewService(ctx).Load(ctx, "SEC_User", null, OQLFilter.CreateHeadEntityFilter(string.Format("FUSERID='{0}'  ", userid)));
                                if (userDy != null && userDy.Count() != 0)
                                {


                                    // This entry is logged with the success status as soon as the
                                    // user is found, even if the steps below make no change.
                                    PostRoleMapHelper.SaveUpdateLog(ctx, ResManager.LoadKDString("修改角色许可映射", "00215142030035694", SubSystemType.BOS, new object[0]), string.Format(_userId, ObjectUtils.GetString(userid)), _successMsg, string.Format(ResManager.LoadKDString("修改用户【{0}】信息", "00215142030035688", SubSystemType.BOS, new object[0]), ObjectUtils.GetString(userDy[0]["NAME"])));
                                    var appGroupList = ObjectUtils.GetString(userDy[0]["FAppGroup"]).Split(',').ToList();

                                    bool needUpdate = false;
                                    // Removals run before additions, so a group in both lists ends
                                    // up present. For example, stored A,B with delGroupApps [B]
                                    // and addGroupApps [B] becomes A, then B is found missing and
                                    // added back, giving A,B.
                                    foreach (var del in delList)
                                    {
                                        if (appGroupList.Contains(del))
                                        {
                                            appGroupList.Remove(del);
                                            needUpdate = true;
                                        }

                                    }

                                    // If any addition is missing, all of addGroupApps is appended
                                    // once and the loop stops. The Distinct below removes the
                                    // duplicates this creates.
                                    foreach (var add in addGroupApps)
                                    {
                                        if (!appGroupList.Contains(add))
                                        {
                                            appGroupList.AddRange(addGroupApps);
                                            needUpdate = true;
                                            break;
                                        }

                                    }

                                    // Distinct here runs whenever anything changed, so
                                    // pre-existing duplicate entries are collapsed too, even when
                                    // the only change was a removal.
                                    if (needUpdate)
                                    {
                                        appGroupList = appGroupList.Distinct().ToList();
                                        userDy[0]["FAppGroup"] = ListUtils.JoinEx(appGroupList, ",");
                                        ourUsers.Add(userDy[0]);
                                    }
                                }

                            }

                        }


                    }


                }

                // Same deferred, config-gated batch save as in the other methods. Changes are only
                // kept when IsAutoSetGroup is on.
                var config = ServiceFactory.GetService<IStaffPostAboutService>(ctx).GetPostRoleIntegrationConfig(ctx);
                if (ourUsers.Count > 0 && config.IsAutoSetGroup)
                {

                    var formMetadata = ServiceFactory.GetMetaDataService(ctx).Load(ctx, "SEC_User") as FormMetadata;
                    var saveResult = ServiceFactory.GetSaveService(ctx).Save(ctx, formMetadata.BusinessInfo, ourUsers.ToArray());
                    if (!saveResult.IsSuccess)
                    {
                        var errorstring = string.Empty;
                        foreach (var err in saveResult.ValidationErrors)
                        {
                            errorstring += string.Format("{0}\r\n", err.Message);
                        }
                        result.Successful = false;
                        result.Message = errorstring;
                        PostRoleMapHelper.SaveUpdateLog(ctx, ResManager.LoadKDString("修改角色许可映射", "00215142030035694", SubSystemType.BOS, new object[0]), string.Empty, _errMsg, string.Format(ResManager.LoadKDString("修改对应用户许可分组信息失败:{0}", "00215142030035701", SubSystemType.BOS, new object[0]), result.Message));
                    }
                    else
                    {
                        PostRoleMapHelper.SaveUpdateLog(ctx, ResManager.LoadKDString("修改角色许可映射", "00215142030035694", SubSystemType.BOS, new object[0]), string.Empty, _successMsg, ResManager.LoadKDString("修改对应用户许可分组成功", "00215142000015528", SubSystemType.BOS, new object[0]));
                    }
                }
         
            }
            catch (Exception ex)
            {
                // Any exception stops the remaining users and skips the save. It is logged with
                // the exception status, and its message is returned.
                PostRoleMapHelper.SaveUpdateLog(ctx, ResManager.LoadKDString("修改角色许可映射", "00215142030035694", SubSystemType.BOS, new object[0]), string.Empty, ResManager.LoadKDString("异常", "00215142030035692", SubSystemType.BOS, new object[0]), ResManager.LoadKDString("修改角色许可映射异常:", "00215142030035703", SubSystemType.BOS, new object[0]) + ex.Message);
                result.Successful = false;
                result.Message = ex.Message;
            }

            // Successful is set to false only on the failure paths above. Otherwise it keeps
            // whatever value the ResultInfo constructor gave it.
            return result;
        }
    }
}
