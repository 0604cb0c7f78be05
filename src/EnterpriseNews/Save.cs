/*
 * Checks, when an enterprise news bill is saved, that the bytes stored in its FIMAGE field can be
 * loaded as an image. The Save plug-in registers HeadImageValidator on the bill header. The
 * validator tries to build an Image from each entity's bytes. When that fails, it reports a
 * localized error through the AddMsg helpers, which pick the display field and build the
 * ValidationErrorInfo added to the validation context. Entities with no image are passed over
 * without error.
 */
using Kingdee.BOS.App;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using Kingdee.BOS.Log;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.ServicePlugIn.EnterpriseNews
{
    [Description("图片格式是否正确")]
    internal class HeadImageValidator : AbstractValidator
    {
        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            // A null or empty batch returns at once and adds no errors.
            if (dataEntities == null || dataEntities.Length <= 0)
            {
                return;
            }
            foreach (ExtendedDataEntity data in dataEntities)
            {
                if (data["FIMAGE"] == null)
                {
                    continue;
                }
                // The cast assumes the field stores the raw uploaded bytes.
                byte[] val = (byte[])data["FIMAGE"];
                //判断是否正确, 图片读不成功，则格式不正确
                Image checkimage = null;
                try
                {
                    using (MemoryStream stream = new MemoryStream(val, 0, val.Length))
                    {
                        //将二进制数据写入Buffer
                        stream.Write(val, 0, val.Length);
                        stream.Position = 0;
                        //用Buffer构造Image类实例
                        checkimage = Image.FromStream(stream, true);
                        checkimage.Dispose();
                    }
                }
                catch (System.Exception error)
                {
                    LoggerWithContext.Error(ctx, "HeadImageValidator-Validate", error.Message, error);
                    // An error is added only when no image was built; an exception raised after
                    // construction is logged but does not block the save.
                    if (checkimage == null)
                    {
                        //保存不成功。原因：上传的标题图片已损坏。请重新上传图片。
                        string msg = ResManager.LoadKDString("保存不成功。原因：上传的标题图片已损坏。请重新上传图片。", "002006000003941", SubSystemType.BOS);
                        // The title joins the localized caption with the bill number, so the
                        // message shows which bill failed.
                        string title = ResManager.LoadKDString("上传标题图片", "002006000003940", SubSystemType.BOS) + data.BillNo;
                        AddMsg(validateContext, data, title, msg, "", ErrorLevel.Error);
                    }
                }
            }
        }
        public static void AddMsg(ValidateContext validateContext, ExtendedDataEntity entity, string title, string msg, string displayToFieldKey = "", ErrorLevel errorLevel = ErrorLevel.Error)
        {
            // A blank display key falls back to the form's bill-number field, if the form has one,
            // so the error is shown against that field; otherwise the blank key is passed on.
            if (displayToFieldKey == null || displayToFieldKey.Trim() == "")
            {
                if (validateContext.BusinessInfo.GetBillNoField() != null)
                {
                    displayToFieldKey = validateContext.BusinessInfo.GetBillNoField().Key;
                }
            }
            // The entity's Id is also passed as the error id to the other overload.
            AddMsg(validateContext, entity, displayToFieldKey, entity["Id"].ToString(), title, msg, errorLevel);
        }
        public static void AddMsg(ValidateContext validateContext, ExtendedDataEntity entity, string displayToFieldKey, string id, string title, string msg, ErrorLevel errorLevel = ErrorLevel.Error)
        {
            ValidationErrorInfo errorInfo = new ValidationErrorInfo(displayToFieldKey, entity.DataEntity["Id"].ToString(), entity.DataEntityIndex, entity.RowIndex, id, msg, title, errorLevel);
            validateContext.AddError(entity.DataEntity, errorInfo);
        }
    }

    [Description("企业新闻保存插件")]
    public class Save : AbstractOperationServicePlugIn
    {
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            base.OnAddValidators(e);
            HeadImageValidator headImageValidator = new HeadImageValidator();
            // Binding to FBillHead makes the validator receive the header entities, where FIMAGE
            // is read.
            headImageValidator.EntityKey = "FBillHead";
            e.Validators.Add(headImageValidator);
        }
    }
}
