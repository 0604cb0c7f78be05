/*
 * Regenerates the runtime metadata form of each audited monitoring object. At the end of the audit
 * transaction, each audited entity's FNumber is passed with the operation's BusinessInfo to
 * SaveWarnObjectMeta. That method reloads the record and removes existing type-1300 metadata with
 * that id when it belongs to the current ISV. It then creates a fresh type-1300 template, copies
 * the record's fields and three plugin lists into its WarnForm, and saves it. Plugin lists come
 * from GetWarnObjRegPluginList, which turns comma-separated id text into a query on registered
 * plugin records.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Data;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.Operation;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Cache;
using Kingdee.BOS.Core.DB;
using Kingdee.BOS.Core.Metadata.DataEntity.Elements;
using Kingdee.BOS.Orm.Permission;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.Contracts;
using Kingdee.BOS.Core;

using Kingdee.BOS;

using Kingdee.BOS.BusinessEntity.Warn.WarnObject;
using Kingdee.BOS.Core.Metadata.DataEntity;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.App.Core;

namespace Kingdee.BOS.App.ServicePlugIn.Warn
{
    /// <summary>
    /// 监控对象审核操作插件
    /// </summary>
    [Description("监控对象审核操作服务插件")]
    public class WarnObjectAuditServicePlugIn : AbstractOperationServicePlugIn
    {
        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            base.BeginOperationTransaction(e);
        }
        public override void BeforeExecuteOperationTransaction(BeforeExecuteOperationTransaction e)
        {
            base.BeforeExecuteOperationTransaction(e);
        }

        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            base.EndOperationTransaction(e);
            // Entities are handled one at a time, and each one gets its own service lookups and
            // save.
            foreach (var model in e.DataEntitys)
            {
                var metaObjecttemplate = ObjectUtils.GetString(model["FNumber"]);//监控对象编码
                long metaObjecttemplateId = Convert.ToInt64(model["Id"]);
                SaveWarnObjectMeta(model, metaObjecttemplate, this.BusinessInfo);
            }
        }

        /// <summary>
        /// 创建开发商元数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="warnObject"></param>
        /// <param name="info"></param>
        private void SaveWarnObjectMeta(DynamicObject data, string warnObject, BusinessInfo info)
        {
            IViewService viewService = ServiceHelper.GetService<IViewService>();
            OperateOption option = OperateOption.Create();
            // Configured so that LoadSingle does not throw when no record matches the id.
            OperateOptionUtils.SetThrowExceptionWhenNotFind(option, false);
            IMetaDataService _metadataService = ServiceFactory.GetMetaDataService(this.Context);
            DynamicObject dynObj = viewService.LoadSingle(this.Context, data["Id"], info.GetDynamicObjectType(), option);
            IDCNewService _dcservice = ServiceFactory.GetDCNewService("");
            ISV isv = _dcservice.GetCurrentISV();

            // Old metadata is deleted only when it exists as type 1300 and either its ISV name
            // matches the current ISV name ignoring case or IsSameIsv accepts its package.
            // Otherwise it is left in place, and a new template is still created and saved below.
            if (_metadataService.IsExistMetaObjectType(this.Context, warnObject, 1300))
            {
                var formMetaData = _metadataService.Load(this.Context, warnObject, true);
                ConvertService _covertservice = new ConvertService();
                bool isSameIsv = formMetaData != null && _covertservice.IsSameIsv(Context, isv, formMetaData.PackageId);
                //保存检查监控对象是否被'他人'删除
                if (formMetaData != null)
                {
                    if (StringUtils.EqualsIgnoreCase(formMetaData.ISV.Name, isv.Name) || isSameIsv)
                    {
                        _metadataService.DeleteWarnObject(this.Context, warnObject, isv);
                    }
                }
            }
            FormMetadata formMetadata = _metadataService.CreateFormTemplate(this.Context, 1300, isv) as FormMetadata;
            formMetadata.ISV = isv;
            // Fields are filled and saved only when the template's first element is a WarnForm.
            // Otherwise nothing is saved and no error is raised.
            if (formMetadata.BusinessInfo != null && formMetadata.BusinessInfo.Elements.Count > 0 && formMetadata.BusinessInfo.Elements[0] is WarnForm)
            {
                WarnForm warnForm = formMetadata.BusinessInfo.Elements[0] as WarnForm;
                warnForm.DataSourceId = ObjectUtils.GetString(dynObj["FDataSourceid_Id"]);
                // The form id is the monitoring object's number, which is the same id the
                // existence check looks up on the next audit.
                warnForm.Id = ObjectUtils.GetString(dynObj["FNumber"]);
                warnForm.Name = dynObj["FName"] as LocaleValue;
                warnForm.SubsysId = ObjectUtils.GetString(dynObj["FSubSysid_Id"]);
                warnForm.ConditionForm = ObjectUtils.GetString(dynObj["FConditionForm_Id"]);
                // 1300 matches the type used for the existence check and for the template.
                warnForm.ModeTypeSubId = 1300;
                // Each plugin list is built from its own comma-separated id field on the reloaded
                // record.
                warnForm.WarnMsgPlugins = CreateMetaDataPlugins(ObjectUtils.GetString(dynObj["FMsgPluginid"]));
                warnForm.WarnAppPlugins = CreateMetaDataPlugins(ObjectUtils.GetString(dynObj["FAppPluginid"]));
                warnForm.WarnSolutionEditPlugins = CreateMetaDataPlugins(ObjectUtils.GetString(dynObj["FControlPluginid"]));
                _metadataService.Save(this.Context, formMetadata);
            }
        }

        /// <summary>
        /// 生成元数据插件列表
        /// </summary>
        /// <param name="pluginId"></param>
        public List<PlugIn> CreateMetaDataPlugins(string pluginId)
        {
            // Each registered plugin becomes a PlugIn whose Id and ClassName are both the
            // registered name, with type 0 and order taken from its Seq. It is enabled only when
            // IsEnable is "1". Empty text, or text with no numeric id, yields an empty list.
            List<WarnObjRegPluginModel> warnPlugins = GetWarnObjRegPluginList(pluginId);
            List<PlugIn> plugins = new List<PlugIn>();
            foreach (var item in warnPlugins)
            {
                PlugIn plugIn = new PlugIn();
                plugIn.Id = item.PluginName;
                plugIn.ClassName = item.PluginName;
                plugIn.PlugInType = 0;
                plugIn.OrderId = item.Seq;
                plugIn.IsEnabled = item.IsEnable == "1";//true or false
                plugins.Add(plugIn);
            }
            return plugins;
        }

        /// <summary>
        /// 获取开发商已注册插件
        /// </summary>
        /// <param name="pluginids"></param>
        /// <returns></returns>
        public List<WarnObjRegPluginModel> GetWarnObjRegPluginList(string pluginids)
        {
            List<WarnObjRegPluginModel> regPlugins = new List<WarnObjRegPluginModel>();
            // Null, empty or whitespace-only text returns an empty list without running a query.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(pluginids))
            {
                return regPlugins;
            }
            // Tokens are trimmed of spaces and single quotes and kept only if they parse as long,
            // so only numbers reach the FID filter. Example: " 101,'102',x" becomes "101,102".
            string idList = string.Join(",", pluginids.Split(',')
                .Select(x => x.Trim().Trim('\''))
                .Where(x => { long id; return long.TryParse(x, out id); }));
            // If no token was numeric, the query is skipped, since the in-list would be empty.
            if (idList.Length == 0)
            {
                return regPlugins;
            }
            OQLFilter filter = new OQLFilter();
            string eqFiltersHead = string.Format("FID in({0})", idList);
            filter.Add(new OQLFilterHeadEntityItem() { EntityKey = "FBillHead", FilterString = eqFiltersHead });
            var regCollection = ServiceHelper.GetService<IViewService>().Load(this.Context,
                "BAS_WarnObjRegPlugin", null, filter);
            if (regCollection != null && regCollection.Length > 0)
            {
                foreach (var obj in regCollection)
                {
                    WarnObjRegPluginModel regPlugin = new WarnObjRegPluginModel();
                    int pkId = 0, orderId = 0;
                    // A value that does not parse leaves 0 as the Id or Seq.
                    int.TryParse(ObjectUtils.GetString(obj["Id"]), out pkId);
                    int.TryParse(ObjectUtils.GetString(obj["FSeq"]), out orderId);
                    regPlugin.Id = pkId;
                    regPlugin.Seq = orderId;
                    regPlugin.PluginName = ObjectUtils.GetString(obj["FPluginName"]);
                    // FIsEnable text "true", in any case, maps to "1" and anything else to "0";
                    // CreateMetaDataPlugins tests for "1".
                    regPlugin.IsEnable = StringUtils.EqualsIgnoreCase(ObjectUtils.GetString(obj["FIsEnable"]), "true") ? "1" : "0";
                    regPlugin.Type = ObjectUtils.GetString(obj["FType"]);
                    regPlugin.WarnObject = ObjectUtils.GetString(obj["FWarnObject"]);
                    regPlugin.Description = ObjectUtils.GetString(obj["FDescription"]);
                    regPlugins.Add(regPlugin);
                }
            }
            return regPlugins;
        }
    }
}
