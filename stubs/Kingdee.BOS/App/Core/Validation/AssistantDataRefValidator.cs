// Stand-in for the Kingdee BOS platform: the validator that refuses an assistant data value that other data refers to.
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Validation;

namespace Kingdee.BOS.App.Core.Validation
{
    /// <summary>a reference: a row of any form whose base data field refers to the assistant data form ("ref" in db/forms/)
    /// holds the value's key</summary>
    public class AssistantDataRefValidator : AbstractValidator
    {
        public AssistantDataRefValidator()
        {
            EntityKey = "FBillHead";
        }

        public override void Validate(ExtendedDataEntity[] dataEntities, ValidateContext validateContext, Context ctx)
        {
            List<BaseDataField> references = new MetaDataService().FormIds()
                .SelectMany(formId => new MetaDataService().Load(ctx, formId).BusinessInfo.Entrys.SelectMany(e => e.Fields))
                .OfType<BaseDataField>().Where(f => f.RefFormId == AssistantData.FormId).ToList();
            foreach (ExtendedDataEntity dataEntity in dataEntities)
            {
                foreach (BaseDataField field in references)
                {
                    List<SqlParam> parameters = new List<SqlParam> { new SqlParam("@id", DbType.Object, dataEntity["Id"]) };
                    string sql = string.Format("SELECT COUNT(1) FROM {0} WHERE {1} = @id", field.Entity.TableName, field.FieldName);
                    if (DBUtils.ExecuteScalar<long>(ctx, sql, 0, parameters.ToArray()) > 0)
                    {
                        validateContext.AddError(dataEntity.DataEntity, new ValidationErrorInfo(field.Key, System.Convert.ToString(dataEntity["Id"]),
                            dataEntity.DataEntityIndex, dataEntity.RowIndex, "AssistantDataRef",
                            string.Format("辅助资料{0}已被{1}引用，不能删除或反审核。", dataEntity["Number"], field.Entity.TableName + "." + field.FieldName),
                            "引用检查", ErrorLevel.Error));
                        break;
                    }
                }
            }
        }
    }
}
