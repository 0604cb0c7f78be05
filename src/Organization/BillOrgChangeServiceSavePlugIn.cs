/*
 * Applies an organization change request to the business bills it lists, inside the save
 * transaction. For each request entity, it loads the target form's metadata and records a target
 * organization for each changed entry in a shared ValueSetter. It then loads the listed bills,
 * rewrites the configured organization field and each control field through SetValueAccConfig, and
 * saves the bills. The proxy notifies plug-ins before and after the whole request and before and
 * after each bill. A cancel from a request-level event stops that request and every later one.
 */
namespace Kingdee.BOS.App.ServicePlugIn.Organization
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Kingdee.BOS.App.Core;
    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.Core.Base.Organization.PlugIn;
    using Kingdee.BOS.Core.Base.Organization.PlugIn.Args;
    using Kingdee.BOS.Core.DynamicForm.PlugIn;
    using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
    using Kingdee.BOS.Core.Enums;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Core.Metadata.FieldElement;
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.Orm.Metadata;
    using Kingdee.BOS.Orm.Metadata.DataEntity;
    using Kingdee.BOS.Resource;
    using Kingdee.BOS.Util;

    /// <summary>
    /// 业务表单组织变更保存服务插件
    /// </summary>
    [Description("业务表单组织变更保存服务插件")]
    public class BillOrgChangeServiceSavePlugIn : AbstractOperationServicePlugIn
    {

        /// <summary>
        /// 事务执行前服务端事件
        /// </summary>
        /// <param name="e">操作事务事件参数</param>
        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            IMetaDataService formMetaService = ServiceHelper.GetService<IMetaDataService>();
            // One ValueSetter and one BillInfo are reused for every request; BusinessInfo and DObj
            // are overwritten before each use.
            ValueSetter accEngine = new ValueSetter();
            BillInfo billConext = new BillInfo();
            billConext.CTX = this.Context;
            foreach (var item in e.DataEntitys)
            {
                DynamicObject cfgObj = item["Bill"] as DynamicObject;
                FormMetadata formMetadata = formMetaService.Load(this.Context, cfgObj["Id"] as string) as FormMetadata;
                BusinessInfo formBillInfo = formMetadata.BusinessInfo;
                // EntryIds outlives the loop, so it must be emptied here or entries from the
                // previous request would still be applied; the proxy is then re-initialised with
                // this request's form metadata.
                accEngine.EntryIds.Clear();
                //初始化组织变更通知插件
                this.proxy.InitProxy(formBillInfo, this.BusinessInfo, this.Context, this.OperationResult);
                //触发组织变更前事件
                BeforeServiceOrgChangedArgs beforeChangedArgs = new BeforeServiceOrgChangedArgs(item, formBillInfo);
                this.proxy.FireBeforeServiceOrgChanged(beforeChangedArgs);
                // A cancel sets CancelOperation and returns at once, so later requests are not
                // processed and base.BeginOperationTransaction is not called.
                e.CancelOperation = beforeChangedArgs.Cancel;
                if (beforeChangedArgs.Cancel)
                {
                    return;
                }
                //取业务表单中配置的组织字段编码和表名称
                var orgFieldKey = item["OrgFieldKey"] as string;
                var tableName = formBillInfo.RootTable.Entity.TableName;
                var pkField = formBillInfo.GetDynamicObjectType().PrimaryKey as DynamicProperty;

                //检查配置在业务表单中组织编码和表名是否为空
                if (string.IsNullOrEmpty(orgFieldKey))
                {
                    throw new KDBusinessException("####",
                        ResManager.LoadKDString("请输入组织。", "002006030021104", SubSystemType.BASE));
                }
                if (string.IsNullOrEmpty(tableName))
                {
                    throw new KDBusinessException("####",
                        ResManager.LoadKDString("请为该单据配置表。", "002006030021105", SubSystemType.BASE));
                }

                var dataIds = new List<object>();
                //获取单据更实体小的所有单据ID，声明变量
                foreach (var billEntity in item["BillChangeEntity"] as DynamicObjectCollection)
                {
                    // Each listed row is marked with status "1" and the success message before any
                    // bill is loaded or changed; these values go onto the request entity, not onto
                    // the bills.
                    var billId = billEntity["BillId"] as string;
                    dataIds.Add(billId);
                    //设置超链接和&执行备注栏
                    billEntity["ExcuteStaus"] = "1";
                    billEntity["ExcuteInfo"] = ResManager.LoadKDString("组织变更成功。", "002006030021282", SubSystemType.BASE);

                    //获取单据更实体下的单据更改原因字段
                    var reasonRows = billEntity["BillChangeSubEntity"] as DynamicObjectCollection;

                    //单据单据更改原因中取字段
                    foreach (var reason in reasonRows)
                    {
                        var entryId = reason["BillEntryId"];
                        if (entryId != null)
                        {
                            string key = entryId.ToString();
                            // Maps each changed entry id, as a string, to the row's target
                            // organization id. The indexer overwrites, so when two rows name the
                            // same entry the later row wins. Example: entries 501 and 502 under a
                            // row with AfterChangeOrgId 100 give {"501":100,"502":100}.
                            accEngine.EntryIds[key] = System.Convert.ToInt32(((DynamicObject)billEntity["AfterChangeOrgId"])["Id"]);
                        }
                    }

                }

                BusinessDataReader reader = new BusinessDataReader(this.Context);
                DynamicObject[] billDatas = reader.Load(dataIds.ToArray(), formBillInfo.GetDynamicObjectType(), false);
                // With no bills loaded, this request skips the after-request event and the save
                // and moves to the next request.
                if(billDatas.Length == 0)
                {
                    continue;
                }
                billConext.BusinessInfo = formBillInfo;
                foreach (DynamicObject curBill in billDatas)
                {
                    //触发单据组织变更前事件
                    BeforeSingleOrgChangedArgs beforeBillChangedArgs = new BeforeSingleOrgChangedArgs(curBill, formBillInfo);
                    this.proxy.FireBeforeSingleOrgChanged(beforeBillChangedArgs);
                    // A bill cancelled here keeps its values but stays in billDatas, so it is
                    // still passed to Save below.
                    if (beforeBillChangedArgs.Cancel)
                    {
                        continue;
                    }
                    billConext.DObj = curBill;
                    //设置组织变更配置，将变更前的组织更改组织变更设计的变更后组织
                    var billConfig = new OrgRefFieldConfig() {FieldKey=orgFieldKey, ControlTypeId=2,DefaultValue="0" };
                    // The request's organization field is applied first, with control type 2 and
                    // default "0", and then each control field row with its own type and default;
                    // all of them go through the ValueSetter holding the EntryIds map built above.
                    accEngine.SetValueAccConfig(billConext, billConfig);

                    //设置控制字段变更
                    foreach (var ctrlField in item["BillCtrlFieldEntity"] as DynamicObjectCollection)
                    {
                        OrgRefFieldConfig cfg = new OrgRefFieldConfig();
                        cfg.FieldKey = ctrlField["FieldKey"] as string;
                        cfg.ControlTypeId = Convert.ToInt16(ctrlField["ControlTypeId"]);
                        cfg.DefaultValue = ctrlField["DefaultValue"] as string;
                        accEngine.SetValueAccConfig(billConext, cfg);
                    }

                    //触发单据组织变更后事件
                    AfterSingleOrgChangedArgs afterBillChangedArgs = new AfterSingleOrgChangedArgs(curBill, formBillInfo);
                    this.proxy.FireAfterSingleOrgChanged(afterBillChangedArgs);
                }
                //触发组织变更后事件
                AfterServiceOrgChangedArgs afterChangedArgs = new AfterServiceOrgChangedArgs(item, formBillInfo);
                this.proxy.FireAfterServiceOrgChanged(afterChangedArgs);
                // A cancel here returns before the save, so this request's bills, already changed
                // in memory, are not saved, and no later request is processed.
                e.CancelOperation = afterChangedArgs.Cancel;
                if (afterChangedArgs.Cancel)
                {
                    return;
                }
            
                //保存单据
                ISaveService saveService = ServiceHelper.GetService<ISaveService>();
                saveService.Save(this.Context, billDatas);
            }
            // Reached only when no request was cancelled.
            base.BeginOperationTransaction(e);
        }



        /// <summary>
        /// One proxy serves all requests of the operation and is re-initialised for each request
        /// before any event is fired through it.
        /// </summary>
        private ChangeOrgServicePlugInProxy proxy = new ChangeOrgServicePlugInProxy();
    }
}
