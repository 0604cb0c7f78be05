using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.MessageSet;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.MessageCenter;
using Kingdee.BOS.Core.MessageCenter.Messageset;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Job;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Kingdee.BOS.App.ServicePlugIn.MessageSet
{
    /// <summary>
    /// 消息配置服务
    /// </summary>
    [Kingdee.BOS.Util.HotUpdate]
    [Description("消息配置服务插件")]
    public class MsgSettingServicePlugIn : Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractOperationServicePlugIn
    {

        /// <summary>
        /// 预操作执行后
        /// </summary>
        /// <param name="e"></param>
        public override void BeforeExecuteOperationTransaction(BeforeExecuteOperationTransaction e)
        {
            base.BeforeExecuteOperationTransaction(e);
        }

        /// <summary>
        /// 操作事务完成之后
        /// </summary>
        /// <param name="e"></param>
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            // Each setting is reloaded through the BAS_MsgSetting metadata, so the type checks
            // read stored values.
            base.EndOperationTransaction(e);
            IMessageSetService msservice = ServiceFactory.GetService<IMessageSetService>(Context);
            IMetaDataService metaDataService = ServiceHelper.GetService<IMetaDataService>();

            FormMetadata metadata = (FormMetadata)metaDataService.Load(this.Context, "BAS_MsgSetting", true);
            BusinessInfo bill = metadata.BusinessInfo;
            IViewService viewService = ServiceFactory.GetViewService(this.Context);
            foreach (DynamicObject currentData in e.DataEntitys)
            {
                string fId = ObjectUtils.GetString(currentData["Id"]);
                OQLFilter filter = new OQLFilter();
                filter.Add(new OQLFilterHeadEntityItem()
                {
                    EntityKey = "FBillHead",
                    FilterString = string.Format("FID='{0}'", fId)
                });
                DynamicObject dy = (DynamicObject)viewService.LoadSingle(this.Context, fId, bill, filter);


                //业务触发
                if (dy != null && StringUtils.EqualsIgnoreCase(ObjectUtils.GetString(dy["FMsgType"]), "3") && ObjectUtils.IsNullOrEmptyOrWhiteSpace(ObjectUtils.GetString(dy["FObjectId"])))
                {
                    MessageSetModel model = msservice.GetMsgSetModel(this.Context, fId);
                    // The background task is given a new service instance because its callback
                    // closes that instance, while msservice is closed at the end of this method.
                    this.RecordMsgSetExecuteRst(ServiceFactory.GetService<IMessageSetService>(Context), model);
                }

                //广告推送
                if (dy != null && StringUtils.EqualsIgnoreCase(ObjectUtils.GetString(dy["FMsgType"]), "4") && StringUtils.EqualsIgnoreCase(ObjectUtils.GetString(dy["FSendAdMethor"]), "2"))
                {
                    MessageSetModel model = msservice.GetMsgSetModel(this.Context, fId);
                    msservice.SendAdMessage(this.Context, model);
                    this.RecordMsgSetExecuteRst(ServiceFactory.GetService<IMessageSetService>(Context), model);
                }
            }
            // This runs once after all rows, even when no row matched either branch.
            msservice.SetMsgCenterScheduleStatus(this.Context, "0");
            ServiceFactory.CloseService(msservice);
            ServiceFactory.CloseService(metaDataService);
            ServiceFactory.CloseService(viewService);
        }

        /// <summary>
        /// 添加校验器
        /// </summary>
        /// <param name="e"></param>
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            EnableValidate validate = new EnableValidate();
            validate.EntityKey = "FBillHead";
            e.Validators.Add(validate);
        }

        private void RecordMsgSetExecuteRst(IMessageSetService msgSetService, MessageSetModel msgSetModel)
        {
            // The task runs on a worker thread. Errors are only logged, so a failure here does not
            // fail the operation. The callback always closes the service that was passed in.
            MainWorker.QuequeTask(
            //需要异步执行的操作  
            new Action(() =>
            {
                try
                {
                    int executor = 0;
                    // A UserId that does not parse as an int leaves executor at 0.
                    int.TryParse(ObjectUtils.GetString(Context.UserId), out executor);

                    MsgSetExecuteResult msgSetExectResult = new MsgSetExecuteResult();
                    msgSetExectResult.MsgSetId = msgSetModel.Id;
                    msgSetExectResult.ObjectTypeId = string.Empty;
                    msgSetExectResult.ExecuteStatus = "0";
                    msgSetExectResult.ExecuteTime = DateTime.Now;
                    msgSetExectResult.Executor = executor;
                    msgSetExectResult.MsgLevel = ObjectUtils.GetString(msgSetModel.Level);
                    msgSetExectResult.ExecuteResultDetail = new List<MsgSetExecuteRstDetail>();

                    List<int> channels = new List<int>();
                    this.GetMessageChannel(msgSetModel, channels);

                    string messageChannel = String.Join(",", channels.ToArray());

                    // Receivers are the fixed ids plus the resolved group users, with duplicates
                    // removed. For example, [1,2] and [2,3] give [1,2,3].
                    List<long> receivers = new List<long>(msgSetModel.ReceiverIds);
                    List<long> groupIds = new List<long>();
                    groupIds = msgSetService.GetReceiverUserIdById(Context, msgSetModel.MsgReceiverId);
                    receivers.AddRange(groupIds);
                    receivers = receivers.Distinct().ToList();

                    foreach (var receiver in receivers)
                    {
                        MsgSetExecuteRstDetail msgSetExecuteRstDetail = new MsgSetExecuteRstDetail();
                        msgSetExecuteRstDetail.MessageChannel = messageChannel;
                        msgSetExecuteRstDetail.ReceiverId = (int)receiver;
                        msgSetExecuteRstDetail.ReceiveTime = DateTime.Now;
                        msgSetExecuteRstDetail.SenderId = executor;
                        msgSetExecuteRstDetail.Description = ResManager.LoadKDString("消息配置触发成功", "00215142030039612", SubSystemType.BOS);
                        msgSetExecuteRstDetail.SendStatus = ObjectUtils.GetString(0);
                        msgSetExectResult.ExecuteResultDetail.Add(msgSetExecuteRstDetail);
                    }

                    msgSetService.DeleteExecution(Context, msgSetModel.Id);

                    msgSetService.RecordMsgSetExecuteResult(Context, msgSetExectResult);
                }
                catch (Exception ex)
                {
                    LoggerWithContext.Error(this.Context, "BAS", string.Format("记录消息配置执行情况异常:{0}", ex.Message), ex);
                }
            }),
            //执行结束所回调方法,ar是回调参数  
            new Action<AsynResult>((ar) =>
            {
                ServiceFactory.CloseService(msgSetService);
            })
            );
        }

        /// <summary>
        /// Channel codes are appended in a fixed order: message center, mobile, mail, light app.
        /// The joined text follows that order.
        /// </summary>
        private void GetMessageChannel(MessageSetModel msgSetModel, List<int> channels)
        {
            if (msgSetModel.IsSendCenterMsg)
            {
                channels.Add((int)MessageCenterChannel.MESSAGECENTER);
            }

            if (msgSetModel.IsSendMobileMsg)
            {
                channels.Add((int)MessageCenterChannel.MOBILE);
            }

            if (msgSetModel.IsSendMailMsg)
            {
                channels.Add((int)MessageCenterChannel.EMAIL);
            }

            if (msgSetModel.IsSendLightAppMsg)
            {
                channels.Add((int)MessageCenterChannel.LIGHTAPP);
            }
        }
        /// <summary>
        /// 校验是否关联消息模板是否已被禁用
        /// </summary>
        public class EnableValidate : AbstractValidator
        {
            public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
            {
                // Without a context no row is checked.
                if (this.Context == null)
                {
                    return;
                }
                IViewService viewService = ServiceFactory.GetViewService(this.Context);
                IMetaDataService metaDataService = ServiceHelper.GetService<IMetaDataService>();

                FormMetadata metadata = (FormMetadata)metaDataService.Load(this.Context, "BAS_MsgSetting", true);
                BusinessInfo bill = metadata.BusinessInfo;
                FormMetadata tempmetadata = (FormMetadata)metaDataService.Load(this.Context, "BAS_MSGTEMPLATE", true);
                BusinessInfo tempbill = tempmetadata.BusinessInfo;
                foreach (ExtendedDataEntity dataEntity in dataEntities)
                {
                    string fId = ObjectUtils.GetString(dataEntity["Id"]);
                    // Rows with a blank Id are not checked.
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(fId))
                    {
                        OQLFilter filter = new OQLFilter();
                        filter.Add(new OQLFilterHeadEntityItem()
                        {
                            EntityKey = "FBillHead",
                            FilterString = string.Format("FID='{0}'", fId)
                        });
                        DynamicObject dy = (DynamicObject)viewService.LoadSingle(this.Context, fId, bill, filter);
                        if (dy != null)
                        {
                            // A loaded setting without the FMsgModelId_Id property is treated the
                            // same as a deleted template.
                            if (!DynamicObjectUtils.Contains(dy, "FMsgModelId_Id"))
                            {
                                string msg = ResManager.LoadKDString("启用失败，消息模板已删除！", "00215142000018580", SubSystemType.BOS);
                                ValidationErrorInfo info = new ValidationErrorInfo(dataEntity["FName"].ToString(), fId, dataEntity.DataEntityIndex, dataEntity.RowIndex, fId, msg, msg, ErrorLevel.FatalError);
                                validateContext.AddError(dataEntity.DataEntity, info);
                            }
                            else
                            {
                                string tempmodelId = ObjectUtils.GetString(dy["FMsgModelId_Id"]);
                                OQLFilter tempfilter = new OQLFilter();
                                tempfilter.Add(new OQLFilterHeadEntityItem()
                                {
                                    EntityKey = "FBillHead",
                                    FilterString = string.Format("FID='{0}'", tempmodelId)
                                });
                                // A template that no longer loads by its id is reported as
                                // deleted.
                                DynamicObject tempmodelobj = (DynamicObject)viewService.LoadSingle(this.Context, tempmodelId, tempbill, tempfilter);
                                if (tempmodelobj != null)
                                {
                                    //已禁用
                                    if (StringUtils.EqualsIgnoreCase(ObjectUtils.GetString(tempmodelobj["ForbidStatus"]), "B"))
                                    {
                                        string msg = ResManager.LoadKDString("启用失败，消息模板已禁用！", "00215142030038758", SubSystemType.BOS);
                                        ValidationErrorInfo info = new ValidationErrorInfo(dataEntity["FName"].ToString(), fId, dataEntity.DataEntityIndex, dataEntity.RowIndex, fId, msg, msg, ErrorLevel.FatalError);
                                        validateContext.AddError(dataEntity.DataEntity, info);
                                    }
                                }
                                else
                                {
                                    string msg = ResManager.LoadKDString("启用失败，消息模板已删除！", "00215142000018580", SubSystemType.BOS);
                                    ValidationErrorInfo info = new ValidationErrorInfo(dataEntity["FName"].ToString(), fId, dataEntity.DataEntityIndex, dataEntity.RowIndex, fId, msg, msg, ErrorLevel.FatalError);
                                    validateContext.AddError(dataEntity.DataEntity, info);
                                }
                            }
                        }

                    }
                }
                ServiceFactory.CloseService(viewService);
                ServiceFactory.CloseService(metaDataService);
            }
        }

    }
}
