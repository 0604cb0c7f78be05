/*
 * Handles forbidding monitoring objects. OnAddValidators registers ForbidValidate on the header
 * entity. For each row it reports an error if any warn solution references the object's number,
 * and another if the stored record's supplier name differs from the current ISV name. At the end
 * of the transaction, each entity's type-1300 metadata, keyed by its FNumber, is deleted when it
 * exists and belongs to the current ISV by name or package. This is the same ownership rule the
 * audit plug-in applies before regenerating that metadata.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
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
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.App.Core;

namespace Kingdee.BOS.App.ServicePlugIn.Warn
{
    /// <summary>
    /// 监控对象禁用插件
    /// </summary>
    [Description("监控对象禁用操作服务插件")]
    public class WarnObjectForbidServicePlugIn : AbstractOperationServicePlugIn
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
            // Services and the current ISV are fetched again for every entity.
            foreach (var model in e.DataEntitys)
            {
                var metaObjecttemplate = ObjectUtils.GetString(model["FNumber"]);//监控对象编码
                long metaObjecttemplateId = Convert.ToInt64(model["Id"]);
                IMetaDataService _metadataService = ServiceFactory.GetMetaDataService(this.Context);
                IDCNewService _dcservice = ServiceFactory.GetDCNewService("");
                ISV isv = _dcservice.GetCurrentISV();
                // Missing metadata, or metadata owned by another ISV, is left in place without an
                // error.
                if (_metadataService.IsExistMetaObjectType(this.Context, metaObjecttemplate, 1300))
                {
                    var formMetaData = _metadataService.Load(this.Context, metaObjecttemplate, true);
                    ConvertService _covertservice = new ConvertService();
                    bool isSameIsv = formMetaData != null && _covertservice.IsSameIsv(Context, isv, formMetaData.PackageId);
                    if (formMetaData != null)
                    {
                        if (StringUtils.EqualsIgnoreCase(formMetaData.ISV.Name, isv.Name) || isSameIsv)
                        {
                            _metadataService.DeleteWarnObject(this.Context, metaObjecttemplate, isv);
                        }
                    }
                }
            }
        }

        private void CheckFobidObject(BeforeExecuteOperationTransaction e)
        {
            if (e.SelectedRows == null)
            {
                return;
            }
            foreach (ExtendedDataEntity item in e.SelectedRows)
            {
                DynamicObject dataEntity = item.DataEntity;
                string warnobj = ObjectUtils.GetString(dataEntity["FNumber"]);//监控对象编码
                //检查监控方案是否被引用
                string Sql = @"SELECT * FROM T_BAS_WARNSOLUTION WHERE FWARNOBJECT=@FWARNOBJECT";
                List<SqlParam> data = new List<SqlParam>()
               {
                   new SqlParam("@FWARNOBJECT", KDDbType.String, warnobj),
               };
                string fbilno = string.Empty;
                using (IDataReader r = DBUtils.ExecuteReader(this.Context, Sql, data))
                {
                    while (r.Read())
                    {
                        fbilno = ObjectUtils.GetString(r["FBILLNO"]);
                        string message = string.Format(ResManager.LoadKDString("监控对象（{0}）已被监控方案（{1}）引用，不能禁用！", "00215142030035078", SubSystemType.BOS), warnobj, fbilno);
                        e.CancelMessage = message;
                        e.Cancel = true;
                        break;
                    }
                }
            }
        }
      
        /// <summary>
        /// ForbidValidate is bound to FBillHead, so it receives each header row as an
        /// ExtendedDataEntity.
        /// </summary>
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            //检查监控对象是否已被监控方案引用
            ForbidValidate validatorField = new ForbidValidate();
            validatorField.EntityKey = "FBillHead";
            e.Validators.Add(validatorField);
        }

      

        /// <summary>
        /// 检查监控对象是否已被监控方案引用
        /// </summary>
        public class ForbidValidate : AbstractValidator
        {
            /// <summary>
            /// Both checks run for every entity and neither stops the other, so one row can collect
            /// two errors.
            /// </summary>
            public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Kingdee.BOS.Context ctx)
            {
                foreach (ExtendedDataEntity data in dataEntities)
                {
                    // The number identifies the object in the solution query and the messages; the
                    // primary key identifies the row in the error.
                    var metaObjecttemplate = ObjectUtils.GetString(data["FNumber"]);//监控对象编码
                    long metaObjecttemplateId = Convert.ToInt64(data["Id"]);

                    //检查监控方案是否使用
                    this.CheckIsSolutionUse(validateContext, data, metaObjecttemplate, metaObjecttemplateId);
                    //检查开发商
                    this.CheckIsvSame(validateContext, data, metaObjecttemplate, metaObjecttemplateId);


                }
            }

            /// <summary>
            /// 查询监控方案是否使用
            /// </summary>
            /// <param name="validateContext"></param>
            /// <param name="data"></param>
            /// <param name="warnObject"></param>
            /// <param name="pkValue"></param>
            private void CheckIsSolutionUse(ValidateContext validateContext, ExtendedDataEntity data, string warnObject, long pkValue)
            {
                OQLFilter filter = new OQLFilter();
                // Single quotes in the number are doubled, and null becomes an empty string,
                // before the number is placed inside the quoted filter literal.
                string eqFiltersHead = string.Format("FWARNOBJECT='{0}'", (warnObject ?? string.Empty).Replace("'", "''"));
                filter.Add(new OQLFilterHeadEntityItem() { EntityKey = "FBillHead", FilterString = eqFiltersHead });
                // Loads every BAS_WarnSolution record whose FWARNOBJECT equals the number; one or
                // more of them makes the forbid fail.
                var collection = ServiceHelper.GetService<IViewService>().Load(this.Context, "BAS_WarnSolution", null, filter);
                if (collection != null && collection.Length > 0)
                {
                    string bills = string.Empty;
                    // Bill numbers are joined with "、". The index starts at 1 and is incremented
                    // after each number, so a separator follows every number but the last. Example
                    // with A, B, C: after A the index is 2 ≤ 3, after B it is 3 ≤ 3, after C it is
                    // 4 > 3, giving "A、B、C".
                    int index = 1;
                    foreach (var obj in collection)
                    {
                        bills += obj["BillNo"];
                        index++;
                        if (index <= collection.Length)
                        {
                            bills += "、";
                        }
                    }
                    string message = string.Format(ResManager.LoadKDString("监控对象（{0}）已被监控方案（{1}）引用，不能禁用！", "00215142030035078", SubSystemType.BOS), warnObject, bills);
                    // The error is built from the row's FName, its primary key (passed twice), its
                    // entity and row indexes, and the message (passed twice). It is set at Error
                    // level and added against the row's data entity.
                    ValidationErrorInfo validationErrorInfo = new ValidationErrorInfo(data["FName"].ToString(),
                        pkValue.ToString(), data.DataEntityIndex, data.RowIndex, pkValue.ToString(), message,
                        message, ErrorLevel.Error);
                    validateContext.AddError(data.DataEntity, validationErrorInfo);

                }
            }
            /// <summary>
            /// 禁用此监控对象操作  检查当前开发商是否为监控对象的开发商
            /// </summary>
            /// <param name="validateContext"></param>
            /// <param name="data"></param>
            /// <param name="warnObject"></param>
            /// <param name="pkValue"></param>
            private void CheckIsvSame(ValidateContext validateContext, ExtendedDataEntity data, string warnObject, long pkValue)
            {
                // The stored record is reloaded by id using the BAS_WarnObject form's business
                // info, and a missing record returns null instead of throwing.
                IViewService viewService = ServiceHelper.GetService<IViewService>();
                OperateOption option = OperateOption.Create();
                OperateOptionUtils.SetThrowExceptionWhenNotFind(option, false);
                IMetaDataService _metadataService = ServiceFactory.GetMetaDataService(this.Context);
                var formBusinessInfo = (_metadataService.Load(this.Context, "BAS_WarnObject", true) as FormMetadata).BusinessInfo;
                DynamicObject dynObj = viewService.LoadSingle(this.Context, data["Id"], formBusinessInfo.GetDynamicObjectType(), option);
                IDCNewService _dcservice = ServiceFactory.GetDCNewService("");
                ISV isv = _dcservice.GetCurrentISV();
                // An error is added only when both the record and the current ISV exist and
                // FSupplierName differs from the ISV name ignoring case; a missing record or ISV
                // passes. This compares the supplier name field, while the end-of-transaction step
                // compares the metadata's ISV name or package.
                if (dynObj != null && isv != null && !StringUtils.EqualsIgnoreCase(ObjectUtils.GetString(dynObj["FSupplierName"]), isv.Name))
                {
                    string message = string.Format(ResManager.LoadKDString("您不是监控对象（{0}）的开发商，不允许禁用！", "00215142030035104", SubSystemType.BOS), warnObject);
                    ValidationErrorInfo validationErrorInfo = new ValidationErrorInfo(data["FName"].ToString(),
                        pkValue.ToString(),
                        data.DataEntityIndex,
                        data.RowIndex,
                        pkValue.ToString(),
                        message,
                        message,
                        ErrorLevel.Error);
                    validateContext.AddError(data.DataEntity, validationErrorInfo);
                }
            }
        }
    }
}
