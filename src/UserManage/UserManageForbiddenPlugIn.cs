/*
 * Runs after a user-disable operation's transaction. It warns about each disabled user who still
 * has uncompleted workflow assignments. Then, only if the operation succeeded, it removes the
 * users' registrations through RemoveRegUser. On public cloud that removal always happens;
 * otherwise it happens only when the registration config enables it. After removal it resyncs the
 * current product model, clears each user's application group and unbinds their cloud accounts.
 * RegForbiddenUser catches and logs every exception, so a cleanup failure is not reported as a
 * failure of the disable operation.
 */
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.UserManager;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.CloudPlat;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Objects.UserManager;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ProductModel;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Workflow.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.ServicePlugIn.UserManage
{
    public class UserManageForbiddenPlugIn : Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractOperationServicePlugIn
    {
        public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
            // Every entity's id is collected, including users with pending tasks; the warning
            // below is informational and does not exclude anyone from deregistration.
            List<long> listCanRegForbiddenUserIds = new List<long>();
            foreach (var item in e.DataEntitys)
            {
                long userID = Convert.ToInt64(item["Id"]);
                string userName = item["Name"].ToString();
                List<long> users = new List<long> { userID };
                listCanRegForbiddenUserIds.Add(userID);
                // The query is made one user at a time, so each count maps to exactly one warning;
                // a user absent from the returned dictionary counts as having no pending tasks.
                var cnt = Kingdee.BOS.Workflow.Contracts.ServiceFactory.GetCenterService(this.Context).GetUserUnCompletedAssignCount(Context, users);
                if (cnt.ContainsKey(userID) && cnt[userID] > 0)
                {
                    // Added as a Warning with PKValue set to the user id, e.g. a user with 3
                    // pending assignments gets a message carrying the count "3" and a "禁用：" title
                    // with the name.
                    this.OperationResult.OperateResult.Add(new OperateResult() {
                        MessageType=MessageType.Warning,
                        Message= string.Format(Kingdee.BOS.Resource.ResManager.LoadKDString("{0}有{1}条待办任务未处理，请及时处理。", "00215142000005643", SubSystemType.BOS, new object[0]), userName, cnt[userID].ToString()),
                        PKValue=userID,
                        Name= string.Format(Kingdee.BOS.Resource.ResManager.LoadKDString("禁用：{0}", "00215142000005672", SubSystemType.BOS, new object[0]), userName)
                    });
                }
            }
            // Deregistration and cleanup run only when the operation result reports success;
            // otherwise no registration, group or cloud binding is touched.
            if (base.OperationResult.IsSuccess) //操作成功
            {
                this.RegForbiddenUser(listCanRegForbiddenUserIds);
            }

            base.AfterExecuteOperationTransaction(e);
        }

        // 注销操作
        public void RegForbiddenUser(List<long> userIds)
        {
            try
            {
                // The config and the product model are read once per call and together choose
                // which branch below deregisters the users.
                UserRegConfig regConfig = Kingdee.BOS.Contracts.ServiceFactory.GetUserService(this.Context).GetUserRegConfig(this.Context);
                // 获取产品信息
                KDProduct product = Kingdee.BOS.Contracts.ServiceFactory.GetDataCenterService(this.Context).GetProductModel(this.Context);
                // For non-public-cloud deployments deregistration is opt-in through
                // IsRegForbiddenUser, and an empty id list skips it.
                if (regConfig.IsRegForbiddenUser&&!product.IsPublicCloud&&userIds.Count>0)//禁用注销用户
                {
                    ResultInfo ri=VerificationHelper.BusinessObjectUsers.RemoveRegUser(this.Context, this.Context.TenantId, this.Context.DBId, userIds.ToArray());
                    // The product model is resynced right after removal and before groups are
                    // cleared, so it picks up the removed registrations.
                    VerificationHelper.ProductModelContainerFactory.TryGetCurrent(this.Context).SyncKDProduct(this.Context);
                    ClearUserAppGroup(userIds);
                    // The RemoveRegUser result is serialized into the log only when debug logging
                    // is on; otherwise it is discarded.
                    if (KDConfiguration.Current.IsStartWriteDebugLog)
                    {
                        LoggerWithContext.Info(this.Context, "BOS RegForbiddenUser RemoveRegUser result:", KDObjectConverter.SerializeObject(ri));
                    }

                }
                else if(product.IsPublicCloud && userIds.Count > 0)//公有云在执行禁用用户会自动注销账号
                {
                    // Same remove, resync, clear and log sequence as above, but the
                    // IsRegForbiddenUser setting is not consulted.
                    ResultInfo ri=VerificationHelper.BusinessObjectUsers.RemoveRegUser(this.Context, this.Context.TenantId, this.Context.DBId, userIds.ToArray());
                    VerificationHelper.ProductModelContainerFactory.TryGetCurrent(this.Context).SyncKDProduct(this.Context);
                    ClearUserAppGroup(userIds);
                    if (KDConfiguration.Current.IsStartWriteDebugLog)
                    {
                        LoggerWithContext.Info(this.Context, "BOS RegForbiddenUser RemoveRegUser result:", KDObjectConverter.SerializeObject(ri));
                    }
                }

                // 禁用用户自动解绑云账号
                ICloudAccountService cloudAccountService = Kingdee.BOS.Contracts.ServiceFactory.GetService<ICloudAccountService>(this.Context);
                // Runs on every call whatever the deployment or config. The "解绑成功" log entry below
                // is written without checking what BatchUnBindCloudAccount returned.
                cloudAccountService.BatchUnBindCloudAccount(this.Context, userIds);
                string description = Kingdee.BOS.Resource.ResManager.LoadKDString("解绑成功", "002014000010961", SubSystemType.BOS, new object[0]);
                Kingdee.BOS.Contracts.ServiceFactory.GetLogService(this.Context).WriteLog(base.Context, new LogObject
                {
                    Environment = OperatingEnvironment.Client,
                    Description = description,
                    OperateName = Kingdee.BOS.Resource.ResManager.LoadKDString("禁用用户自动解除绑定", "00215142000009089", SubSystemType.BOS, new object[0]),
                    ObjectTypeId = "SEC_User"
                });
            }
            catch (Exception ex)
            {
                // Any exception above ends up here. Steps that already ran are not undone, later
                // steps such as the cloud unbind are skipped, and the operation result is left
                // unchanged.
                LoggerWithContext.Error(this.Context, "BOS RegForbiddenUser error:", ex.Message, ex);
            }
            

        }
        // 清空用户分组信息
        private void ClearUserAppGroup(List<long> userIds)
        {
            // With an empty list no UpdateUserGroup call is made.
            if (userIds.Count() > 0)
            {
                List<RegUserInfo> regUserInfos = new List<RegUserInfo>();
                // Each id becomes one RegUserInfo, and all of them go out in a single
                // UpdateUserGroup call, e.g. ids 101 and 102 give two entries.
                foreach (long id in userIds)
                {
                    RegUserInfo reginfo = new RegUserInfo();
                    reginfo.UserID = id;
                    reginfo.ApplicationGroup = "";
                    regUserInfos.Add(reginfo);
                }
                ResultInfo rs = Kingdee.BOS.Contracts.ServiceFactory.GetUserService(base.Context).UpdateUserGroup(base.Context, regUserInfos);
                if (KDConfiguration.Current.IsStartWriteDebugLog)
                {
                    LoggerWithContext.Info(this.Context, "RegForbiddenUser ClearUserAppGroup result:", KDObjectConverter.SerializeObject(rs));
                }
            }
        }
    }
}
