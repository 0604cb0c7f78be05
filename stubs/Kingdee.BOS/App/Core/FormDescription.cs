// Stand-in for the Kingdee BOS platform: the parts of a form description (db/forms/<form id>.json) beyond entities and
// fields: the kind of a field ("type": BillStatus with "statusItems", BillType, MultiLangText; "ref" or "display": base
// data; "items": a combo of named values), its caption ("name"), the form's
// kind ("elementType": 400 is base data) and key fields ("masterPk", "pkType", "numberField", "nameField", "createOrgField", "useOrgField", "billStatus") and an
// easy report's setting ("easyReport").
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.StatusElement;
using Kingdee.BOS.Core.Report.EasyReport;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core
{
    internal static class FormDescription
    {
        /// <summary>a multilingual field's column is in the entity's table_L, not in the entity's own table</summary>
        internal static bool IsMultiLang(JsonElement field)
        {
            return MetaDataService.Text(field, "type") == "MultiLangText";
        }

        /// <summary>a base data field (refId: its key's property), else the field of the description's type</summary>
        internal static Field CreateField(JsonElement element, string key, DynamicProperty property, string column, Entity entity, DynamicProperty refId)
        {
            Field field;
            switch (refId != null ? "BaseData" : MetaDataService.Text(element, "type"))
            {
                case "BaseData":
                    JsonElement reference;
                    field = new BaseDataField(key, property)
                    {
                        RefIDDynamicProperty = refId,
                        RefFormId = element.TryGetProperty("ref", out reference) && reference.ValueKind == JsonValueKind.String ? reference.GetString() : null,
                        SrcDisplayFieldName = MetaDataService.Text(element, "display")
                    };
                    break;
                case "BillStatus":
                    BillStatusField status = new BillStatusField(key, property);
                    JsonElement items;
                    if (element.TryGetProperty("statusItems", out items))
                    {
                        status.StatusItems.AddRange(items.EnumerateArray().Select(i => new StatusItem { StatusValue = MetaDataService.Text(i, "value"), StatusName = MetaDataService.Text(i, "name") }));
                    }
                    field = status;
                    break;
                case "BillType":
                    field = new BillTypeField(key, property);
                    break;
                case "MultiLangText":
                    field = new MultiLangTextField(key, property);
                    break;
                default:
                    JsonElement values;
                    if (MetaDataService.Text(element, "display") != null)
                    {
                        field = new BaseDataField(key, property) { SrcDisplayFieldName = MetaDataService.Text(element, "display") };
                    }
                    else if (element.TryGetProperty("items", out values))
                    {
                        ComboField combo = new ComboField(key, property);
                        foreach (JsonProperty item in values.EnumerateObject())
                        {
                            combo.Items[int.Parse(item.Name)] = item.Value.GetString();
                        }
                        field = combo;
                    }
                    else
                    {
                        field = new Field(key, property);
                    }
                    break;
            }
            field.FieldName = column;
            field.Name = new LocaleValue(MetaDataService.Text(element, "name") ?? key);
            field.Entity = entity;
            return field;
        }

        /// <summary>the form of the description with its key fields; an easy report's metadata carries its setting</summary>
        internal static FormMetadata CreateMetadata(JsonElement element, string formId, BusinessInfo info)
        {
            JsonElement setting;
            bool easyReport = element.TryGetProperty("easyReport", out setting);
            Form form = easyReport ? new EasyReportFormBase
            {
                SettingInfo = setting.Deserialize<EasyReportSettingInfo>(new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                    Converters = { new JsonStringEnumConverter() }
                })
            } : info.GetForm();
            form.Id = formId;
            form.PkFieldName = info.Entrys.Count > 0 ? info.Entrys[0].EntryPkFieldName : null;
            form.PkFieldType = MetaDataService.Text(element, "pkType") == "Uniqueidentifier" ? EnumPkFieldType.Uniqueidentifier : EnumPkFieldType.Int;
            form.MasterPKFieldName = MetaDataService.Text(element, "masterPk");
            JsonElement elementType;
            form.ElementType = element.TryGetProperty("elementType", out elementType) ? elementType.GetInt32() : 0;
            form.NumberFieldKey = MetaDataService.Text(element, "numberField");
            form.NameFieldKey = MetaDataService.Text(element, "nameField");
            form.CreateOrgFieldKey = MetaDataService.Text(element, "createOrgField");
            form.UseOrgFieldKey = MetaDataService.Text(element, "useOrgField");
            info.Form = form;
            info.BillStatusFieldKey = MetaDataService.Text(element, "billStatus");
            return easyReport ? new EasyReportFormMetaData(info) : new FormMetadata(info);
        }
    }
}
