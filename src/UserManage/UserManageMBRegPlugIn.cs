/*
 * Binds users to an external account service when a user operation's transaction ends. For each
 * entity, a blank MBAccont unbinds the user by resetting the account, state and token columns in
 * T_SEC_user. Otherwise the session's bound account is checked, and an explicit non-admin result
 * rejects the row with a warning. An unregistered user gets an address built from the account and
 * the enterprise mail domain. If that address already exists, or creation fails, the row is reset
 * and a warning is added. If creation succeeds, the returned tokens are stored and RegState is
 * set. WriteLog records each existence result and each creation attempt in the operation log.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.UserManager;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Weibo;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.ServicePlugIn.UserManage
{
    public class UserManageMBRegPlugIn : AbstractOperationServicePlugIn
    {
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            // Enterprise parameters are loaded once before the loop; their Email supplies the
            // domain part of every generated address.
            ISystemParameterService service = ServiceHelper.GetService<ISystemParameterService>();
            EnterpriseMB enterpriseMBPara = service.GetEnterpriseMBPara(base.Context);
            foreach (DynamicObject dataEntity in e.DataEntitys)
            {
                // RegState as read decides whether registration is attempted; an already
                // registered user with a non-blank account only goes through the admin check.
                bool regState = (bool)dataEntity["RegState"];
                bool mailExists = false;
                string rtnMessage = string.Empty;
                string mbAccount = (string)dataEntity["MBAccont"];
                KDWeiboServiceUtils utils = new KDWeiboServiceUtils();
                // A blank or whitespace-only account means unbind. The SQL clears the account,
                // state, token, secret and weibo user id for this row, and the entity field is
                // normalized to "".
                if (string.IsNullOrWhiteSpace(mbAccount))
                {
                    string sql = "update T_SEC_user set FMBAccont='', FRegState = '0',FAccessToken='', FTokenSecret='',FWeiboUserId='' where FUserId=@FUserId";
                    DBUtils.Execute(base.Context, sql, new List<SqlParam> { new SqlParam("@FUserId", KDDbType.Int64, Convert.ToInt64(dataEntity["Id"])) });
                    dataEntity["MBAccont"] = "";
                }
                else
                {
                    // Verification uses the session's WeiboAuthInfo, not this row's account. A
                    // response containing "error:" skips the admin check, and processing
                    // continues.
                    string credentials = utils.VerifyCredentials(base.Context.WeiboAuthInfo);
                    if (!credentials.Contains("error:"))
                    {
                        JSONObject credentialInfo = KDObjectConverter.DeserializeObject<JSONObject>(credentials);
                        // Only an explicit admin value of false rejects; a response without an
                        // "admin" key passes. Rejection clears MBAccont in the entity only, leaves
                        // the table row as saved, and moves on to the next entity.
                        if (credentialInfo.Keys.Contains<string>("admin") && !Convert.ToBoolean(credentialInfo["admin"]))
                        {
                            string failMessage = ResManager.LoadKDString("注册失败！", "002006030013636", SubSystemType.BOS, new object[0]);
                            base.OperationResult.OperateResult.Add(new OperateResult
                            {
                                MessageType = MessageType.Warning,
                                Message = failMessage + string.Format(ResManager.LoadKDString("您绑定的云之家帐号[{0}]不是管理员", "002006030022851", SubSystemType.BOS, new object[0]), base.Context.WeiboAuthInfo.Account)
                            });
                            dataEntity["MBAccont"] = "";
                            continue;
                        }
                    }
                    if (!regState)
                    {
                        string email = enterpriseMBPara.Email;
                        // An account A and domain D give "A@D".
                        string userEmail = mbAccount + "@" + email;
                        // rtnMessage is filled by reference, and it is appended to the log text
                        // for either outcome.
                        mailExists = utils.VerifyMailExists(base.Context.WeiboAuthInfo, userEmail, ref rtnMessage);
                        if (mailExists)
                        {
                            string registeredMessage = userEmail + ResManager.LoadKDString("已经在金蝶云之家进行了注册！", "002006030013633", SubSystemType.BOS, new object[0]);
                            // The regState argument is !mailExists, which is false here, so an
                            // address that already exists is logged with the failure text.
                            WriteLog(userEmail, !mailExists, registeredMessage + rtnMessage);
                            base.OperationResult.OperateResult.Add(new OperateResult
                            {
                                MessageType = MessageType.Warning,
                                Message = registeredMessage
                            });
                            // The existing address is not bound: the row is reset to the unbound
                            // state, and the entity field is cleared to match.
                            string resetSql = "update T_SEC_user set FMBAccont='', FRegState = '0',FAccessToken='', FTokenSecret='',FWeiboUserId='' where FUserId=@FUserId";
                            DBUtils.Execute(base.Context, resetSql, new List<SqlParam> { new SqlParam("@FUserId", KDDbType.Int64, Convert.ToInt64(dataEntity["Id"])) });
                            dataEntity["MBAccont"] = "";
                        }
                        else
                        {
                            // Creation is attempted only with a non-empty domain and account. If
                            // the domain is empty, regState stays false and the failure branch
                            // below runs with rtnMessage still empty.
                            if (!(string.IsNullOrEmpty(email) || string.IsNullOrEmpty(mbAccount)))
                            {
                                string userName = (string)dataEntity["Name"];
                                // On success rtnMessage holds the creation response JSON, which is
                                // parsed below for the tokens.
                                regState = utils.CreateUser(base.Context.WeiboAuthInfo, userEmail, userName, ref rtnMessage);
                                WriteLog(userEmail, regState, rtnMessage);
                            }
                            if (regState)
                            {
                                // Each missing key leaves its value as "", so a partial response
                                // still marks the user registered. The nested "user" object's "id"
                                // becomes FWeiboUserId.
                                JSONObject createResult = KDObjectConverter.DeserializeObject<JSONObject>(rtnMessage);
                                string accessToken = "";
                                string accessTokenSecret = "";
                                string accessTokenId = "";
                                string userJson = "";
                                if (createResult.ContainsKey("user"))
                                {
                                    userJson = createResult["user"].ToString();
                                    JSONObject userInfo = KDObjectConverter.DeserializeObject<JSONObject>(userJson);
                                    if (userInfo.ContainsKey("id"))
                                    {
                                        accessTokenId = userInfo["id"].ToString();
                                    }
                                }
                                if (createResult.ContainsKey("accessToken"))
                                {
                                    accessToken = createResult["accessToken"].ToString();
                                }
                                if (createResult.ContainsKey("accessTokenSecret"))
                                {
                                    accessTokenSecret = createResult["accessTokenSecret"].ToString();
                                }
                                // FMBAccont is not in this update, so the account saved with the
                                // entity stays in place.
                                string updateSql = "update T_SEC_user set FRegState = '1',FAccessToken=@FAccessToken, FTokenSecret=@FTokenSecret,FWeiboUserId=@FWeiboUserId where FUserId=@FUserId";
                                DBUtils.Execute(base.Context, updateSql, new List<SqlParam>
                                {
                                    new SqlParam("@FAccessToken", KDDbType.String, accessToken),
                                    new SqlParam("@FTokenSecret", KDDbType.String, accessTokenSecret),
                                    new SqlParam("@FWeiboUserId", KDDbType.String, accessTokenId),
                                    new SqlParam("@FUserId", KDDbType.Int64, Convert.ToInt64(dataEntity["Id"]))
                                });
                                // The entity is set to match the row just written, so later steps
                                // see the new state.
                                dataEntity["RegState"] = true;
                            }
                            else
                            {
                                string failText = ResManager.LoadKDString("注册失败！", "002006030013636", SubSystemType.BOS, new object[0]);
                                string message = userEmail + failText + rtnMessage;
                                base.OperationResult.OperateResult.Add(new OperateResult
                                {
                                    MessageType = MessageType.Warning,
                                    Message = message
                                });
                                // The same reset as the other failure paths, so a failed creation
                                // leaves no partial binding in the table.
                                string clearSql = "update T_SEC_user set FMBAccont='', FRegState = '0',FAccessToken='', FTokenSecret='',FWeiboUserId='' where FUserId=@FUserId";
                                DBUtils.Execute(base.Context, clearSql, new List<SqlParam> { new SqlParam("@FUserId", KDDbType.Int64, Convert.ToInt64(dataEntity["Id"])) });
                                dataEntity["MBAccont"] = "";
                                dataEntity["RegState"] = false;
                            }
                        }
                    }
                }
            }
            base.EndOperationTransaction(e);
        }

        /// <summary>
        /// Writes one operation-log entry under the current form id in the system-setting
        /// subsystem. regState chooses the success or failure description, and rtnMessage is
        /// appended only on failure.
        /// </summary>
        private void WriteLog(string userEmail, bool regState, string rtnMessage)
        {
            if (regState)
            {
                string operateName = ResManager.LoadKDString("注册云之家", "002006030013639", SubSystemType.BOS, new object[0]);
                string description = userEmail + ResManager.LoadKDString("注册成功！", "002006030013642", SubSystemType.BOS, new object[0]);
                ServiceFactory.GetService<ILogService>(this.Context).WriteLog(base.Context, new LogObject
                {
                    Environment = OperatingEnvironment.Client,
                    ObjectTypeId = base.BusinessInfo.GetForm().Id,
                    SubSystemId = FormConst.SubSystem_SysSetting,
                    OperateName = operateName,
                    Description = description
                });
            }
            else
            {
                string operateName = ResManager.LoadKDString("注册云之家", "002006030013639", SubSystemType.BOS, new object[0]);
                string description = userEmail + ResManager.LoadKDString("注册失败！", "002006030013636", SubSystemType.BOS, new object[0]);
                ServiceFactory.GetService<ILogService>(this.Context).WriteLog(base.Context, new LogObject
                {
                    Environment = OperatingEnvironment.Client,
                    ObjectTypeId = base.BusinessInfo.GetForm().Id,
                    SubSystemId = FormConst.SubSystem_SysSetting,
                    OperateName = operateName,
                    Description = description + rtnMessage
                });
            }
        }
    }
}
