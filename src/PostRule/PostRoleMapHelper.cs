/*
 * Keeps user role assignments in step with post-to-role mappings. AddPostRoleMap and
 * DeletePostRule resolve a post id to its employees, then to their user accounts. For each user
 * they call AddUserRoleInfo or DeleteUserRoleInfo, which load the SEC_User record and change its
 * organization and role rows in memory without saving it. Every changed user is then saved in one
 * batch through the save service. Each public method first calls Initconfig, because the
 * integration config sits in a thread-static field, and progress and failures are written through
 * SaveUpdateLog.
 */
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Objects.Post;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.ServicePlugIn.PostRule
{
    /// <summary>
    /// 岗位角色映射帮助类
    /// </summary>
    public static class PostRoleMapHelper
    {
        /// <summary>
        /// 记录日志的错误
        /// </summary>
        private static string _errorMsg = ResManager.LoadKDString("失败", "00215142030035689", SubSystemType.BOS);

        /// <summary>
        /// 记录日志的成功
        /// </summary>
        private static string _successMsg = ResManager.LoadKDString("成功", "00215142030035700", SubSystemType.BOS);

        /// <summary>
        /// 记录日志的添加
        /// </summary>
        private static string _AddpostRolemap = ResManager.LoadKDString("添加岗位角色映射", "00215142030035717", SubSystemType.BOS);

        /// <summary>
        /// 操作对象-记录
        /// </summary>
        private static string _postRolemap = ResManager.LoadKDString("岗位角色映射", "00215142000015556", SubSystemType.BOS);

        /// <summary>
        /// 岗位ID
        /// </summary>
        private static string _postId = ResManager.LoadKDString("岗位ID:{0}", "00215142030035713", SubSystemType.BOS);

        /// <summary>
        /// 删除岗位角色映射
        /// </summary>
        private static string _delPostRoleMap = ResManager.LoadKDString("删除岗位角色映射", "00215142030035723", SubSystemType.BOS);

        /// <summary>
        /// 未配置自动分配角色
        /// </summary>
        private static string _undoMsg = ResManager.LoadKDString("未配置自动分配角色，不修改对应角色信息", "00215181030035881", SubSystemType.BOS);

        /// <summary>
        /// BOS配置的参数
        /// </summary>
        [ThreadStatic]
        private static PostRoleConfig _config;


        /// <summary>
        /// Loads the post-role integration config into the thread-static _config. It has to run on
        /// the calling thread before _config is read, because a thread that never called it sees
        /// null. Every method below calls it first, so the flag reflects current settings on each
        /// call.
        /// </summary>
        public static void Initconfig(Context ctx)
        {
            _config = ServiceFactory.GetService<IStaffPostAboutService>(ctx).GetPostRoleIntegrationConfig(ctx);
        }
        /// <summary>
        /// 添加/修改 岗位角色映射 对应 修改用户角色信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="postId"></param>
        /// <param name="roleList"></param>
        /// <returns></returns>
        public static ResultInfo AddPostRoleMap(Context ctx, string postId, long userOrgId, List<long> roleList)
        {
            Initconfig(ctx);
            // Starts as success with an empty message, and each exit path below overwrites this. A
            // run that saves successfully returns it unchanged.
            ResultInfo result = new ResultInfo(string.Empty, true);
            try
            {
                //检查是否开启自动分配，如果否 则不处理
                if (!_config.IsAutoSetRole)
                {
                    // When automatic role assignment is off, this is a successful no-op that is
                    // only logged. The log call goes straight to the service rather than through
                    // the wrapper, so an exception from it reaches the outer catch.
                    result.Message = _undoMsg;
                    result.Successful = true;
                    ServiceFactory.GetService<IStaffPostAboutService>(ctx).SaveUpdateLog(ctx, _AddpostRolemap, string.Format(_postId, postId), _successMsg, result.Message);
                    return result;
                }

                // The post id is validated only after the config check, so a non-integer id is
                // accepted silently while auto-assignment is disabled. This guard lets the
                // int.Parse below assume a valid integer.
                if (!StringUtils.IsInt(postId))
                {
                    result.Successful = false;
                    result.Message = "Postid is not Int";
                    return result;
                }
                // Resolves the post to the ids of the employees who hold it. A failed lookup ends
                // the call with Successful false and the service's message.
                ResultInfo<List<int>> personIds = ServiceFactory.GetService<IStaffPostAboutService>(ctx).GetPersonByPostId(ctx, int.Parse(postId));
                if (!personIds.Successful)
                {
                    result.Successful = false;
                    result.Message = personIds.Message;
                    SaveUpdateLog(ctx, _AddpostRolemap, string.Format(_postId, postId), _errorMsg, string.Format(ResManager.LoadKDString("通过岗位ID获取员工失败 postId:{0} \r\n{1}", "00215142030035718", SubSystemType.BOS), postId, personIds.Message));
                    return result;
                }
                // No employees on the post means there is nothing to change, so the call returns
                // success, although the log entry is written with the failure label.
                if (personIds.Result.Count() == 0)
                {
                    result.Successful = true;
                    result.Message = ResManager.LoadKDString("未找到需要修改的员工信息", "00215181030035882", SubSystemType.BOS);
                    SaveUpdateLog(ctx, _AddpostRolemap, string.Format(_postId, postId), _errorMsg, result.Message);
                    return result;
                }
                // Maps the employee ids to user accounts. Each link carries the user id and the
                // roles the user already holds, each role tagged with its organization.
                ResultInfo<List<UserRoleLink>> useridFromEmployee = ServiceFactory.GetService<IStaffPostAboutService>(ctx).GetUserInfoBypersonID(ctx, personIds.Result);
                if (!useridFromEmployee.Successful)
                {
                    result.Successful = false;
                    result.Message = useridFromEmployee.Message;
                    SaveUpdateLog(ctx, _AddpostRolemap, string.Format(_postId, postId), _errorMsg, string.Format(ResManager.LoadKDString("通过员工获取用户失败:{0}", "00215142030035719", SubSystemType.BOS), useridFromEmployee.Message));
                    return result;
                }
                // Employees without linked users also end as success with nothing changed.
                if (useridFromEmployee.Result.Count() == 0)
                {
                    result.Successful = true;
                    result.Message = ResManager.LoadKDString("未找到需要修改的员工信息", "00215181030035882", SubSystemType.BOS);
                    SaveUpdateLog(ctx, _AddpostRolemap, string.Format(_postId, postId), _errorMsg, result.Message);
                    return result;
                }
                List<DynamicObject> dyList = new List<DynamicObject>();
                // AddUserRoleInfo returns a null Result when the user already has every role or
                // cannot be loaded, and such users are skipped. Only modified user objects are
                // collected for the batch save.
                foreach (UserRoleLink link in useridFromEmployee.Result)
                {
                    List<RoleInfo> allroleInfo = link.RoleList;
                    long userId = link.Userid;

                    var userRoleInfo = AddUserRoleInfo(ctx, allroleInfo, userId, userOrgId, roleList);
                    if (userRoleInfo.Successful && userRoleInfo.Result != null)
                    {
                        dyList.Add(userRoleInfo.Result);
                    }

                }
                // If no user needed a change, no save is attempted.
                if (dyList.Count() == 0)
                {
                    result.Successful = true;
                    result.Message = ResManager.LoadKDString("未找到需要修改的员工信息", "00215181030035882", SubSystemType.BOS);
                    SaveUpdateLog(ctx, _AddpostRolemap, string.Format(_postId, postId), _errorMsg, result.Message);
                    return result;
                }
                // Always true here, because the empty case has already returned. All changed users
                // go to a single Save call against the SEC_User business info, so they are
                // validated and persisted together.
                if (dyList.Count > 0)
                {
                    //构造.net 元数据
                    Kingdee.BOS.Core.Metadata.FormMetadata meta = (Kingdee.BOS.Core.Metadata.FormMetadata)ServiceFactory.GetMetaDataService(ctx).Load(ctx, "SEC_User", true);
                    //保存
                    IOperationResult saveResult = ServiceFactory.GetSaveService(ctx).Save(ctx, meta.BusinessInfo, dyList.ToArray());
                    // On failure, each validation message is joined with CRLF into one text. For
                    // two errors "A" and "B" it becomes "A\r\nB\r\n", which is both returned and
                    // logged.
                    if (!saveResult.IsSuccess)
                    {
                        string errinfo = string.Empty;
                        foreach (ValidationErrorInfo validationErrorInfo in saveResult.ValidationErrors)
                        {
                            errinfo += string.Format("{0}\r\n", validationErrorInfo.Message);
                        }
                        //记录日志
                        result.Successful = false;
                        result.Message = errinfo;
                        SaveUpdateLog(ctx, _AddpostRolemap, string.Empty, _errorMsg, string.Format(ResManager.LoadKDString("通过保存对应用户信息失败:{0}", "00215142000015546", SubSystemType.BOS), errinfo));
                    }
                    else
                    {
                        SaveUpdateLog(ctx, _AddpostRolemap, string.Empty, _successMsg, ResManager.LoadKDString("保存关联用户成功", "00215142000015547", SubSystemType.BOS));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown inside the try, including from the service calls, is logged
                // as an exception entry and turned into a failed result that carries the exception
                // message.
                SaveUpdateLog(ctx, _AddpostRolemap, string.Empty, ResManager.LoadKDString("异常", "00215142030035692", SubSystemType.BOS), ResManager.LoadKDString("保存关联用户异常:", "00215142030035722", SubSystemType.BOS) + ex.Message);
                result.Successful = false;
                result.Message = ex.Message;
            }
            return result;
        }
        /// <summary>
        /// 删除岗位角色映射对应的用户信息上的角色
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="postId"></param>
        /// <param name="roleList"></param>
        /// <returns></returns>
        public static ResultInfo DeletePostRule(Context ctx, string postId, long userOrgId, List<long> roleList)
        {
            // Same flow as AddPostRoleMap, but it removes roles. A role is taken away only if no
            // other post the employee holds in the same organization still grants it.
            Initconfig(ctx);
            ResultInfo result = new ResultInfo(string.Empty, true);

            try
            {
                // Unlike the add path, the integer check runs before the auto-assign check, so a
                // non-integer post id fails even when automatic assignment is off.
                if (!StringUtils.IsInt(postId))
                {
                    result.Successful = false;
                    result.Message = "Postid is not Int";
                    return result;
                }
                //检查是否开启自动分配，如果否 则不处理
                if (!_config.IsAutoSetRole)
                {
                    result.Message = _undoMsg;
                    result.Successful = true;
                    ServiceFactory.GetService<IStaffPostAboutService>(ctx).SaveUpdateLog(ctx, _delPostRoleMap, string.Format(_postId, postId), _successMsg, result.Message);
                    return result;
                }
                //所有要修改用户角色的员工ID
                ResultInfo<List<int>> personIds = ServiceFactory.GetService<IStaffPostAboutService>(ctx).GetPersonByPostId(ctx, int.Parse(postId));
                if (!personIds.Successful)
                {
                    result.Successful = false;
                    result.Message = personIds.Message;
                    SaveUpdateLog(ctx, _delPostRoleMap, string.Format(_postId, postId), _errorMsg, string.Format(ResManager.LoadKDString("通过岗位ID获取员工失败:{0} \r\n{1}", "00215142000015550", SubSystemType.BOS), postId, personIds.Message));
                    return result;
                }
                if (personIds.Result.Count() == 0)
                {
                    result.Successful = true;
                    result.Message = ResManager.LoadKDString("未找到需要修改的员工信息", "00215142030035856", SubSystemType.BOS);
                    SaveUpdateLog(ctx, _delPostRoleMap, string.Format(_postId, postId), _errorMsg, result.Message);
                    return result;
                }
                // Builds a comma-separated id list for log targets only. Ids 5 and 7 give ",5,7",
                // because each step prepends the separator to the previous text, leading comma
                // included.
                string personIdStr = string.Empty;
                foreach (var id in personIds.Result)
                {
                    personIdStr = string.Format("{0},{1}", personIdStr, id.GetString());
                }
                //获取要修改的所有人员信息
                ResultInfo<List<UserRoleLink>> useridFromEmployee = ServiceFactory.GetService<IStaffPostAboutService>(ctx).GetUserInfoBypersonID(ctx, personIds.Result);
                if (!useridFromEmployee.Successful)
                {
                    result.Successful = false;
                    result.Message = useridFromEmployee.Message;
                    SaveUpdateLog(ctx, _delPostRoleMap, string.Format(ResManager.LoadKDString("员工ID:{0}", "00215142000015551", SubSystemType.BOS), personIdStr), _errorMsg, string.Format(ResManager.LoadKDString("通过员工ID获取用户信息失败:{0}", "00215142000015552", SubSystemType.BOS), useridFromEmployee.Message));
                    return result;
                }
                if (useridFromEmployee.Result.Count() == 0)
                {
                    result.Successful = true;
                    result.Message = ResManager.LoadKDString("未找到需要修改的员工信息", "00215142030035856", SubSystemType.BOS);
                    SaveUpdateLog(ctx, _delPostRoleMap, string.Format(_postId, postId), _errorMsg, result.Message);
                    return result;
                }
                //获取员工剩下的所有岗位对应的角色信息，修改，因为岗位角色映射是多人员
                var postRoleMap = ServiceFactory.GetService<IStaffPostAboutService>(ctx).GetPersonInfoByPersonId(ctx, personIds.Result);
                // A failed mapping lookup is logged but does not stop the delete. Later, every
                // role in roleList is treated as undeclared elsewhere, because the loop checks
                // postRoleMap.Successful.
                if (!postRoleMap.Successful)
                {
                    LoggerWithContext.Info(ctx, "BOS DeletePostRule:", string.Format("Get GetPersonInfoByPersonId Error:{0}", postRoleMap.Message));
                    SaveUpdateLog(ctx, _delPostRoleMap, string.Format(ResManager.LoadKDString("员工ID:{0}", "00215142000015551", SubSystemType.BOS), personIdStr), _errorMsg, string.Format(ResManager.LoadKDString("获取员工对应的所有岗位角色映射失败:{0}", "00215142030035727", SubSystemType.BOS), postRoleMap.Message));
                }
                // An empty mapping list is logged but does not return, so processing continues and
                // the roles are removed from every user.
                if (postRoleMap.Result.Count() == 0)
                {
                    result.Successful = true;
                    result.Message = ResManager.LoadKDString("未找到员工对应的岗位角色映射", "00215142000015680", SubSystemType.BOS);
                    SaveUpdateLog(ctx, _delPostRoleMap, string.Format(_postId, postId), _errorMsg, result.Message);
                }
                List<DynamicObject> dyList = new List<DynamicObject>();
                foreach (UserRoleLink link in useridFromEmployee.Result)
                {
                    List<RoleInfo> allroleInfo = link.RoleList;
                    long userId = link.Userid;
                    long personId = link.PersonId;
                    List<long> deleteRoleList = new List<long>();
                    //保存已经申明的角色
                    List<long> nowRoleList = new List<long>();
                    // nowRoleList collects the roles that the same employee still receives from
                    // other posts in the same organization.
                    if (postRoleMap.Successful && postRoleMap.Result != null)
                    {
                        // 查询出相同人员的 非当前被修改岗位 并且 是同一个组织的信息 
                        var roleRelateFromOtherPost = postRoleMap.Result.Where(a => a.PersonId == personId && a.PostId != int.Parse(postId) && a.OrgId == userOrgId).ToList();
                        foreach (var relate in roleRelateFromOtherPost)
                        {
                            var nowRoleInfo = relate.RoleList;
                            foreach (var n in nowRoleInfo)
                            {
                                nowRoleList.Add(n.RoleId);
                            }
                        }

                    }
                    // Subtracts the roles still granted elsewhere. For roleList {10, 11}, where
                    // another post in the same organization grants {11}, only {10} is passed on
                    // for removal.
                    foreach (var item in roleList)
                    {
                        if (!nowRoleList.Contains(item))
                        {
                            //仅添加 员工不在其他岗位角色里申明的角色
                            deleteRoleList.Add(item);
                        }
                    }
                    // A null Result means the user holds none of the roles in that organization or
                    // could not be loaded, so the user is left out of the save.
                    var userRoleInfo = DeleteUserRoleInfo(ctx, allroleInfo, userId, userOrgId, deleteRoleList);
                    if (userRoleInfo.Successful && userRoleInfo.Result != null)
                    {
                        dyList.Add(userRoleInfo.Result);
                    }

                }
                // Unlike the add path, an empty dyList returns the default success without
                // logging.
                if (dyList.Count > 0)
                {
                    //构造.net 元数据
                    Kingdee.BOS.Core.Metadata.FormMetadata meta = (Kingdee.BOS.Core.Metadata.FormMetadata)ServiceFactory.GetMetaDataService(ctx).Load(ctx, "SEC_User", true);
                    //保存
                    IOperationResult saveResult = ServiceFactory.GetSaveService(ctx).Save(ctx, meta.BusinessInfo, dyList.ToArray());
                    // Collects validation errors into one CRLF-separated message, just as the add
                    // path does.
                    if (!saveResult.IsSuccess)
                    {
                        string errinfo = string.Empty;
                        foreach (ValidationErrorInfo validationErrorInfo in saveResult.ValidationErrors)
                        {
                            errinfo += string.Format("{0}\r\n", validationErrorInfo.Message);
                        }
                        //记录日志
                        result.Successful = false;
                        result.Message = errinfo;
                        SaveUpdateLog(ctx, _delPostRoleMap, string.Empty, _errorMsg, string.Format(ResManager.LoadKDString("删除岗位角色映射同步修改用户信息失败:{0}", "00215142000015554", SubSystemType.BOS), errinfo));
                    }
                    else
                    {
                        SaveUpdateLog(ctx, _delPostRoleMap, string.Empty, _successMsg, ResManager.LoadKDString("保存关联用户成功", "00215142000015547", SubSystemType.BOS));
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from anywhere in the delete flow, including the per-user loop.
                // Nothing is saved in that case.
                SaveUpdateLog(ctx, _delPostRoleMap, string.Empty, ResManager.LoadKDString("异常", "00215142030035692", SubSystemType.BOS), ResManager.LoadKDString("删除岗位角色映射异常:", "00215142000015555", SubSystemType.BOS) + ex.Message);
                result.Successful = false;
                result.Message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 修改对应用户信息的角色
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="allroleInfo">用户对应角色信息</param>
        /// <param name="userId">用户信息</param>
        /// <param name="userOrgId">用户组织</param>
        /// <param name="roleList">此岗位对应角色</param>
        /// <returns></returns>
        public static ResultInfo<DynamicObject> AddUserRoleInfo(Context ctx, List<RoleInfo> allroleInfo, long userId, long userOrgId, List<long> roleList)
        {
            // Can be called on its own, so it loads the config too, even though its callers
            // already have.
            Initconfig(ctx);
            // 先检查角色的角色是否可用
            var roleFilt = ServiceFactory.GetService<IStaffPostAboutService>(ctx).GetFiltRoleIdByOrgId(ctx, roleList, userOrgId);
            if (roleFilt.Successful && roleFilt.Result != null) roleList = roleFilt.Result;
            ResultInfo<DynamicObject> result = new ResultInfo<DynamicObject>(string.Empty, null, true);
            try
            {
                // 获取映射角色和用户已赋角色没有交互的角色（能将其他组织已赋角色去掉，避免，员工和角色组织不能相同的校验）
                var notInThisOrgRole = roleList.Where(a => { return !allroleInfo.Any(b => { return b.RoleId == a && b.OrgId == userOrgId; }); }).ToList();
                // Nothing to add, so this returns success with a null Result, and the caller
                // leaves the user out of the save.
                if (notInThisOrgRole.Count() == 0)
                {
                    SaveUpdateLog(ctx, _postRolemap, string.Format(ResManager.LoadKDString("用户ID:{0}", "00215142030035697", SubSystemType.BOS), userId), _successMsg, "未修改用户信息，不用重新保存");
                    return result;
                }

                if (notInThisOrgRole.Count > 0)
                {
                    // 获取需要更新的用户信息
                    DynamicObject[] users = ServiceFactory.GetViewService(ctx).Load(ctx, "SEC_User", null, OQLFilter.CreateHeadEntityFilter(string.Format("FUSERID='{0}'  ", userId))) as DynamicObject[];
                    if (users == null || users.Count() == 0)
                    {
                        SaveUpdateLog(ctx, _postRolemap, string.Format(ResManager.LoadKDString("用户ID:{0}", "00215142030035697", SubSystemType.BOS), userId), _successMsg, ResManager.LoadKDString("通过用户ID未获取到对应用户信息", "00215142030035706", SubSystemType.BOS));
                        return result;
                    }
                    DynamicObject user = users[0];//赋权用户数据           

                    DynamicObjectCollection userOrg = (DynamicObjectCollection)user["Userorg"];
                    //取得用户岗位对应组织，如果此岗位对应组织当前未有赋值，则创建新组织，赋值
                    DynamicObject sameOrg = userOrg.FirstOrDefault(a => Convert.ToInt32(a["FOrgID_Id"]) == userOrgId) as DynamicObject;
                    if (sameOrg == null)
                    {
                        // The user has no row for this organization yet, so one is created with a
                        // role row for each missing role and appended to the user's organization
                        // collection.
                        sameOrg = new DynamicObject(userOrg.DynamicCollectionItemPropertyType);
                        sameOrg["FOrgID_Id"] = userOrgId;
                        // 以获角色
                        DynamicObjectCollection entityRole = (DynamicObjectCollection)sameOrg["EntityRole"];
                        foreach (long roleid in notInThisOrgRole)
                        {
                            DynamicObject oneRole = new DynamicObject(entityRole.DynamicCollectionItemPropertyType);
                            oneRole["FRoleId_Id"] = roleid;
                            entityRole.Add(oneRole);
                        }
                        userOrg.Add(sameOrg);
                    }
                    else
                    {
                        //已获得角色
                        DynamicObjectCollection entityRole = (DynamicObjectCollection)sameOrg["EntityRole"];
                        List<DynamicObject> addEntityRoleList = new List<DynamicObject>();
                        foreach (var roleid in notInThisOrgRole)
                        {

                            // Existing role rows are matched by the string form of the id, so a
                            // stored id and a long match on equal text.
                            DynamicObject oneRole = entityRole.FirstOrDefault(c => c["FRoleId_Id"].GetString() == roleid.GetString()) as DynamicObject;
                            if (oneRole == null)
                            {
                                // A role with no row in this organization gets a new row, queued
                                // in addEntityRoleList and added after the loop.
                                oneRole = new DynamicObject(entityRole.DynamicCollectionItemPropertyType);
                                oneRole["FRoleId_Id"] = roleid;
                                addEntityRoleList.Add(oneRole);
                            }
                            else
                            {
                                addEntityRoleList.Add(oneRole);
                            }
                        }
                        foreach (var addEntity in addEntityRoleList)
                        {
                            entityRole.Add(addEntity);
                        }
                    }
                    // Returns the modified but unsaved user, and the caller batches it for the
                    // save. The log entry records the user's name.
                    result.Result = user;
                    SaveUpdateLog(ctx, _postRolemap, ObjectUtils.GetString(userId), string.Empty, string.Format(ResManager.LoadKDString("修改用户【{0}】信息", "00215142030035688", SubSystemType.BOS), user["NAME"]));
                }
            }
            catch (Exception ex)
            {
                // Any exception produces a failed result with a null Result, which the caller
                // skips.
                SaveUpdateLog(ctx, ResManager.LoadKDString("修改岗位角色映射", "00215142030035732", SubSystemType.BOS), string.Empty, ResManager.LoadKDString("异常", "00215142030035692", SubSystemType.BOS), ResManager.LoadKDString("修改岗位角色映射异常:", "00215142000015559", SubSystemType.BOS) + ex.Message);
                result.Successful = false;
                result.Message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 移除用户角色
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="allroleInfo"></param>
        /// <param name="userId"></param>
        /// <param name="userOrgId"></param>
        /// <param name="roleList"></param>
        /// <returns></returns>
        private static ResultInfo<DynamicObject> DeleteUserRoleInfo(Context ctx, List<RoleInfo> allroleInfo, long userId, long userOrgId, List<long> roleList)
        {
            // Mirrors AddUserRoleInfo in reverse. It returns a modified, unsaved user, or a null
            // Result when nothing applies.
            Initconfig(ctx);
            ResultInfo<DynamicObject> result = new ResultInfo<DynamicObject>(string.Empty, null, true);
            try
            {
                // 先检查角色的角色是否可用
                var roleFilt = ServiceFactory.GetService<IStaffPostAboutService>(ctx).GetFiltRoleIdByOrgId(ctx, roleList, userOrgId);
                // As in the add path, a failed or null filter result leaves roleList unchanged.
                if (roleFilt.Successful && roleFilt.Result != null) roleList = roleFilt.Result;
                var sameOrgRoleInfo = allroleInfo.Where(a => a.OrgId == userOrgId).ToList();
                // Intersects the requested roles with those the user holds in this organization.
                // For roleList {10, 11}, where the user has 10 in org 1 and 11 in org 2, and
                // userOrgId is 1, only {10} is removed.
                var deleteRoleList = roleList.Where(a => sameOrgRoleInfo.Any(b => b.RoleId == a)).ToList();// 如果本实体组织有赋角色，则删除
                // When the intersection is empty, the user is not loaded and the result stays
                // successful with a null Result.
                if (deleteRoleList.Count() > 0)
                {
                    // 获取需要更新的用户信息
                    DynamicObject[] users = ServiceFactory.GetViewService(ctx).Load(ctx, "SEC_User", null, OQLFilter.CreateHeadEntityFilter(string.Format("FUSERID='{0}'  ", userId))) as DynamicObject[];
                    if (users == null || users.Count() == 0)
                    {
                        SaveUpdateLog(ctx, _postRolemap, string.Format(ResManager.LoadKDString("用户ID:{0}", "00215142030035697", SubSystemType.BOS), userId), _successMsg, ResManager.LoadKDString("通过用户ID未获取到对应用户信息", "00215142030035706", SubSystemType.BOS));
                        return result;
                    }
                    DynamicObject user = users[0];//赋权用户数据           
                    DynamicObjectCollection userOrg = (DynamicObjectCollection)user["Userorg"];
                    // 存储用户组织为空的形合体，删除

                    List<DynamicObject> toRemoveEmptyOrg = new List<DynamicObject>();

                    // 不需要逐个组织循环判断，角色只能是相同组织的角色，此处修改成：判断角色组织是否有对应用户组织的字段
                    foreach (DynamicObject oneUserOrg in userOrg)
                    {
                        int nowOrgId = Convert.ToInt32(oneUserOrg["FOrgID_Id"]);
                        if (nowOrgId == userOrgId)
                        {
                            DynamicObjectCollection entityRole = (DynamicObjectCollection)oneUserOrg["EntityRole"];
                            //要移除的角色
                            List<DynamicObject> toRemoveEntity = new List<DynamicObject>();
                            foreach (DynamicObject role in entityRole)
                            {
                                // Parses the stored role id through its string form so it can be
                                // compared with the long ids in deleteRoleList.
                                long roleId = long.Parse(role["FRoleId_Id"].GetString());
                                if (deleteRoleList.Contains(roleId))
                                {
                                    toRemoveEntity.Add(role);
                                }
                            }
                            foreach (var td in toRemoveEntity)
                            {
                                entityRole.Remove(td);
                            }
                            // An organization row left with no roles is marked for removal, so the
                            // user does not keep an empty organization entry.
                            if (entityRole.Count == 0)
                            {
                                toRemoveEmptyOrg.Add(oneUserOrg);
                            }
                        }
                    }
                    // Empty organization rows are removed after the outer loop for the same
                    // reason: userOrg must not change while it is being enumerated.
                    foreach (DynamicObject emptyOrg in toRemoveEmptyOrg)
                    {
                        userOrg.Remove(emptyOrg);
                    }
                    result.Result = user;
                    SaveUpdateLog(ctx, _postRolemap, ObjectUtils.GetString(userId), string.Empty, string.Format(ResManager.LoadKDString("修改用户【{0}】信息", "00215142030035688", SubSystemType.BOS), user["NAME"]));
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged under the delete-mapping operation name and turned into a
                // failed result with a null Result.
                SaveUpdateLog(ctx, _delPostRoleMap, string.Empty, ResManager.LoadKDString("异常", "00215142030035692", SubSystemType.BOS), ResManager.LoadKDString("删除岗位角色映射异常:", "00215142000015555", SubSystemType.BOS) + ex.Message);
                result.Successful = false;
                result.Message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="operateName">操作名称</param>
        /// <param name="regUserName">目标(被操作的对象)：岗位ID----UserId</param>
        /// <param name="operateResult">操作结果</param> 
        /// <param name="description">描述 </param>
        public static void SaveUpdateLog(Context ctx, string operateName, string regUserName, string operateResult, string description)
        {
            // Any exception from the log service is caught and sent to the error log, so a logging
            // failure never aborts the role update that called it.
            try
            {
                ServiceFactory.GetService<IStaffPostAboutService>(ctx).SaveUpdateLog(ctx, operateName, regUserName, operateResult, description);
            }
            catch (Exception ex)
            {
                LoggerWithContext.Error(ctx, "SaveUpdateLog", ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes an info entry only when debug logging is switched on in the configuration. The
        /// title and message are combined into one formatted line under the "BOS" category.
        /// </summary>
        public static void WriteLogInfo(Context ctx, string title, string message)
        {
            if (KDConfiguration.Current.IsStartWriteDebugLog)
            {
                LoggerWithContext.Info(ctx, "BOS", string.Format("title:{0} message:{1}", title, message));
            }
        }
    }
}
