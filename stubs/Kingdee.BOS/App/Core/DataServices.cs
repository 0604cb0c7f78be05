// Stand-in for the Kingdee BOS platform: the metadata and data services, reading and writing a form's tables
// through its description in db/forms/<form id>.json.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.Json;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core
{
    public class MetaDataService : IMetaDataService
    {
        /// <summary>the form descriptions: db/forms/ beside the program, a file for each form</summary>
        private static readonly string FormsFolder = Path.Combine(AppContext.BaseDirectory, "db", "forms");

        public FormMetadata Load(Context ctx, string formId, bool isLoadTemplate = true)
        {
            string file = Path.Combine(FormsFolder, formId + ".json");
            if (!File.Exists(file))
            {
                throw new KeyNotFoundException("no form description for " + formId + " in " + FormsFolder);
            }
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file)))
            {
                JsonElement form = document.RootElement;
                List<Entity> entities = new List<Entity>();
                foreach (JsonElement entityElement in form.GetProperty("entities").EnumerateArray())
                {
                    entities.Add(LoadEntity(entityElement, entities.Count == 0 ? null : entities[0]));
                }
                JsonElement billNo;
                string billNoKey = form.TryGetProperty("billNo", out billNo) ? billNo.GetString() : null;
                BusinessInfo businessInfo = new BusinessInfo(entities, billNoKey);
                JsonElement formElement;
                if (form.TryGetProperty("form", out formElement))
                {
                    JsonElement elementType;
                    businessInfo.Form = new Kingdee.BOS.Core.Metadata.FormElement.Form
                    {
                        Id = formId,
                        ElementType = formElement.TryGetProperty("elementType", out elementType) ? elementType.GetInt32() : 0,
                        CreateOrgFieldKey = Text(formElement, "createOrg"),
                        UseOrgFieldKey = Text(formElement, "useOrg"),
                        NumberFieldKey = Text(formElement, "number"),
                        NameFieldKey = Text(formElement, "name"),
                        PkFieldName = entities[0].DynamicObjectType.PrimaryKey.ColumnName,
                        PkFieldType = Kingdee.BOS.Core.Metadata.FormElement.EnumPkFieldType.Long,
                        MasterPKFieldName = Text(formElement, "masterPk")
                    };
                }
                return new FormMetadata(businessInfo);
            }
        }

        /// <summary>the copy of a form's metadata as an integrated bill is kept by the metadata store, outside the form
        /// descriptions here: the stand-in reports the call, and the copy keeps the form id that it was given</summary>
        public string CopyAndSaveIntegratedBill(Kingdee.BOS.Core.Objects.CreateIntegratedParam param)
        {
            Console.Error.WriteLine("MetaDataService.CopyAndSaveIntegratedBill billId={0} newFormId={1} fieldKeys={2}", param.BillId, param.NewFormId, string.Join(",", param.FieldKeys));
            return param.NewFormId;
        }

        /// <summary>an entity with its table and primary key (property Id); an entry is a collection property of the head,
        /// whose column is the entry table's column that holds the head's key (fk)</summary>
        private static Entity LoadEntity(JsonElement element, Entity head)
        {
            string key = element.GetProperty("key").GetString();
            DynamicObjectType type = new DynamicObjectType(key, Text(element, "table"));
            type.PrimaryKey = type.RegisterProperty("Id", Text(element, "pk"));
            Entity entity = head == null ? new Entity(key, type) : new EntryEntity(key, type);
            foreach (JsonElement fieldElement in element.GetProperty("fields").EnumerateArray())
            {
                DynamicProperty property = type.RegisterProperty(Text(fieldElement, "property"), Text(fieldElement, "column"));
                entity.Fields.Add(new Field(Text(fieldElement, "key"), property));
            }
            if (head != null)
            {
                head.DynamicObjectType.RegisterProperty(Text(element, "property"), Text(element, "fk"), type);
            }
            return entity;
        }

        private static string Text(JsonElement element, string name)
        {
            JsonElement value;
            return element.TryGetProperty(name, out value) ? value.GetString() : null;
        }
    }

    public class ViewService : IViewService
    {
        /// <summary>the rows of the type's table with these primary keys, in the order of the keys, with their entries</summary>
        public DynamicObject[] Load(Context ctx, object[] pkArray, DynamicObjectType type)
        {
            List<SqlParam> parameters = pkArray.Select((pk, i) => new SqlParam("@pk" + i, DbType.Object, pk)).ToList();
            List<DynamicObject> result = FormTables.Read(ctx, type, type.PrimaryKey.ColumnName + " IN (" + string.Join(",", parameters.Select(p => p.Name)) + ")", parameters);
            return result.OrderBy(o => Array.FindIndex(pkArray, pk => Convert.ToString(pk) == Convert.ToString(o["Id"]))).ToArray();
        }
    }

    public class SaveService : ISaveService
    {
        /// <summary>writes each entity's head row (an update where its primary key stands, else an insert with a new key),
        /// then replaces its entry rows</summary>
        public IOperationResult Save(Context ctx, BusinessInfo businessInfo, DynamicObject[] dataEntities)
        {
            DynamicObjectType type = businessInfo.GetDynamicObjectType();
            if (type.TableName != null)
            {
                foreach (DynamicObject dataEntity in dataEntities)
                {
                    FormTables.Write(ctx, type, dataEntity, null, null);
                }
            }
            return new OperationResult();
        }

        /// <summary>writes each entity through its own type's table</summary>
        public IOperationResult Save(Context ctx, DynamicObject[] dataEntities)
        {
            foreach (DynamicObject dataEntity in dataEntities)
            {
                FormTables.Write(ctx, dataEntity.DynamicObjectType, dataEntity, null, null);
            }
            return new OperationResult();
        }
    }

    public class DeleteService : IDeleteService
    {
        /// <summary>deletes the head rows with these keys and their entry rows</summary>
        public IOperationResult Delete(Context ctx, BusinessInfo businessInfo, object[] pkIds)
        {
            DynamicObjectType type = businessInfo.GetDynamicObjectType();
            List<SqlParam> parameters = pkIds.Select((pk, i) => new SqlParam("@pk" + i, DbType.Object, pk)).ToList();
            string keys = " IN (" + string.Join(",", parameters.Select(p => p.Name)) + ")";
            foreach (DynamicProperty entry in FormTables.Entries(type))
            {
                DBUtils.Execute(ctx, "DELETE FROM " + entry.CollectionItemType.TableName + " WHERE " + entry.ColumnName + keys, parameters);
            }
            DBUtils.Execute(ctx, "DELETE FROM " + type.TableName + " WHERE " + type.PrimaryKey.ColumnName + keys, parameters);
            return new OperationResult();
        }
    }

    /// <summary>reads and writes an entity's rows, and those of its entries, through its type's table and columns</summary>
    internal static class FormTables
    {
        /// <summary>the entry collections of a type that are stored in a table of their own</summary>
        internal static IEnumerable<DynamicProperty> Entries(DynamicObjectType type)
        {
            return type.Properties.Where(p => p.CollectionItemType != null && p.CollectionItemType.TableName != null && p.ColumnName != null);
        }

        internal static List<DynamicObject> Read(Context ctx, DynamicObjectType type, string where, List<SqlParam> parameters)
        {
            List<DynamicProperty> columns = type.Properties.Where(p => p.ColumnName != null && p.CollectionItemType == null).ToList();
            string sql = string.Format("SELECT {0} FROM {1} WHERE {2} ORDER BY {3}",
                string.Join(",", columns.Select(c => c.ColumnName)), type.TableName, where, type.PrimaryKey.ColumnName);
            List<DynamicObject> result = new List<DynamicObject>();
            foreach (DataRow row in DBUtils.ExecuteDataSet(ctx, sql, parameters).Tables[0].Rows)
            {
                DynamicObject dataEntity = new DynamicObject(type);
                for (int i = 0; i < columns.Count; i++)
                {
                    dataEntity[columns[i].Name] = row[i] == DBNull.Value ? null : row[i];
                }
                foreach (DynamicProperty entry in Entries(type))
                {
                    DynamicObjectCollection rows = (DynamicObjectCollection)dataEntity[entry.Name];
                    foreach (DynamicObject entryRow in Read(ctx, entry.CollectionItemType, entry.ColumnName + "=@head", new List<SqlParam> { new SqlParam("@head", DbType.Object, dataEntity["Id"]) }))
                    {
                        rows.Add(entryRow);
                    }
                }
                result.Add(dataEntity);
            }
            return result;
        }

        /// <summary>an update where the row's key stands, else an insert with a new key; a head's entry rows are replaced</summary>
        internal static void Write(Context ctx, DynamicObjectType type, DynamicObject dataEntity, string headColumn, object headKey)
        {
            string pkColumn = type.PrimaryKey.ColumnName;
            List<DynamicProperty> columns = type.Properties.Where(p => p.ColumnName != null && p.CollectionItemType == null && p != type.PrimaryKey).ToList();
            if (IsEmptyKey(dataEntity["Id"]))
            {
                dataEntity["Id"] = Convert.ToInt64(DBUtils.ExecuteDataSet(ctx, string.Format("SELECT IFNULL(MAX({0}),0)+1 FROM {1}", pkColumn, type.TableName)).Tables[0].Rows[0][0]);
            }
            List<string> names = columns.Select(c => c.ColumnName).ToList();
            List<SqlParam> parameters = columns.Select((c, i) => new SqlParam("@p" + i, DbType.Object, ColumnValue(dataEntity[c.Name]))).ToList();
            if (headColumn != null)
            {
                names.Add(headColumn);
                parameters.Add(new SqlParam("@head", DbType.Object, headKey));
            }
            parameters.Add(new SqlParam("@pk", DbType.Object, dataEntity["Id"]));
            string update = string.Format("UPDATE {0} SET {1} WHERE {2}=@pk", type.TableName,
                string.Join(",", names.Select((c, i) => c + "=" + parameters[i].Name)), pkColumn);
            if (names.Count == 0 || DBUtils.Execute(ctx, update, parameters) == 0)
            {
                DBUtils.Execute(ctx, string.Format("INSERT INTO {0} ({1}) VALUES ({2})", type.TableName,
                    string.Join(",", names.Concat(new[] { pkColumn })), string.Join(",", parameters.Select(p => p.Name))), parameters);
            }
            foreach (DynamicProperty entry in Entries(type))
            {
                DBUtils.Execute(ctx, "DELETE FROM " + entry.CollectionItemType.TableName + " WHERE " + entry.ColumnName + "=@head",
                    new List<SqlParam> { new SqlParam("@head", DbType.Object, dataEntity["Id"]) });
                foreach (DynamicObject entryRow in (DynamicObjectCollection)dataEntity[entry.Name])
                {
                    Write(ctx, entry.CollectionItemType, entryRow, entry.ColumnName, dataEntity["Id"]);
                }
            }
        }

        private static bool IsEmptyKey(object pk)
        {
            return pk == null || Convert.ToString(pk) == "0" || Convert.ToString(pk) == "";
        }

        /// <summary>a referenced base data object is stored by its key</summary>
        private static object ColumnValue(object value)
        {
            DynamicObject reference = value as DynamicObject;
            return reference != null ? reference["Id"] : value;
        }
    }
}
