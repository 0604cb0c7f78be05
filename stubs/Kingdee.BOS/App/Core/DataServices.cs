// Stand-in for the Kingdee BOS platform: the metadata and data services, reading and writing a form's tables
// through its description in db/forms.json.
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
        /// <summary>the file of form descriptions: db/forms.json beside the program</summary>
        private static readonly string FormsFile = Path.Combine(AppContext.BaseDirectory, "db", "forms.json");

        public FormMetadata Load(Context ctx, string formId, bool isLoadTemplate = true)
        {
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(FormsFile)))
            {
                JsonElement form;
                if (!document.RootElement.TryGetProperty(formId, out form))
                {
                    throw new KeyNotFoundException("no form description for " + formId + " in " + FormsFile);
                }
                List<Entity> entities = new List<Entity>();
                foreach (JsonElement entityElement in form.GetProperty("entities").EnumerateArray())
                {
                    entities.Add(LoadEntity(entityElement, entities.Count == 0 ? null : entities[0]));
                }
                JsonElement billNo;
                string billNoKey = form.TryGetProperty("billNo", out billNo) ? billNo.GetString() : null;
                return new FormMetadata(new BusinessInfo(entities, billNoKey));
            }
        }

        /// <summary>an entity with its table and primary key (property Id); an entry is a collection property of the head</summary>
        private static Entity LoadEntity(JsonElement element, Entity head)
        {
            string key = element.GetProperty("key").GetString();
            DynamicObjectType type = new DynamicObjectType(key, Text(element, "table"));
            type.PrimaryKey = type.RegisterProperty("Id", Text(element, "pk"));
            Entity entity = new Entity(key, type);
            foreach (JsonElement fieldElement in element.GetProperty("fields").EnumerateArray())
            {
                DynamicProperty property = type.RegisterProperty(Text(fieldElement, "property"), Text(fieldElement, "column"));
                entity.Fields.Add(new Field(Text(fieldElement, "key"), property));
            }
            if (head != null)
            {
                head.DynamicObjectType.RegisterProperty(Text(element, "property"), null, type);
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
        /// <summary>the rows of the type's table with these primary keys, in the order of the keys</summary>
        public DynamicObject[] Load(Context ctx, object[] pkArray, DynamicObjectType type)
        {
            List<DynamicProperty> columns = type.Properties.Where(p => p.ColumnName != null).ToList();
            List<SqlParam> parameters = pkArray.Select((pk, i) => new SqlParam("@pk" + i, DbType.Object, pk)).ToList();
            string sql = string.Format("SELECT {0} FROM {1} WHERE {2} IN ({3})",
                string.Join(",", columns.Select(c => c.ColumnName)), type.TableName, type.PrimaryKey.ColumnName,
                string.Join(",", parameters.Select(p => p.Name)));
            List<DynamicObject> result = new List<DynamicObject>();
            foreach (DataRow row in DBUtils.ExecuteDataSet(ctx, sql, parameters).Tables[0].Rows)
            {
                DynamicObject dataEntity = new DynamicObject(type);
                for (int i = 0; i < columns.Count; i++)
                {
                    dataEntity[columns[i].Name] = row[i] == DBNull.Value ? null : row[i];
                }
                result.Add(dataEntity);
            }
            return result.OrderBy(o => Array.FindIndex(pkArray, pk => Convert.ToString(pk) == Convert.ToString(o["Id"]))).ToArray();
        }
    }

    public class SaveService : ISaveService
    {
        /// <summary>writes each entity's head row: an update where its primary key stands, else an insert with a new key</summary>
        public IOperationResult Save(Context ctx, BusinessInfo businessInfo, DynamicObject[] dataEntities)
        {
            DynamicObjectType type = businessInfo.GetDynamicObjectType();
            OperationResult result = new OperationResult();
            if (type.TableName == null)
            {
                return result;
            }
            List<DynamicProperty> columns = type.Properties.Where(p => p.ColumnName != null && p != type.PrimaryKey).ToList();
            foreach (DynamicObject dataEntity in dataEntities)
            {
                string pkColumn = type.PrimaryKey.ColumnName;
                if (IsEmptyKey(dataEntity["Id"]))
                {
                    dataEntity["Id"] = Convert.ToInt64(DBUtils.ExecuteDataSet(ctx, string.Format("SELECT IFNULL(MAX({0}),0)+1 FROM {1}", pkColumn, type.TableName)).Tables[0].Rows[0][0]);
                }
                List<SqlParam> parameters = columns.Select((c, i) => new SqlParam("@p" + i, DbType.Object, ColumnValue(dataEntity[c.Name]))).ToList();
                parameters.Add(new SqlParam("@pk", DbType.Object, dataEntity["Id"]));
                string update = string.Format("UPDATE {0} SET {1} WHERE {2}=@pk", type.TableName,
                    string.Join(",", columns.Select((c, i) => c.ColumnName + "=@p" + i)), pkColumn);
                if (columns.Count == 0 || DBUtils.Execute(ctx, update, parameters) == 0)
                {
                    DBUtils.Execute(ctx, string.Format("INSERT INTO {0} ({1}) VALUES ({2})", type.TableName,
                        string.Join(",", columns.Select(c => c.ColumnName).Concat(new[] { pkColumn })),
                        string.Join(",", parameters.Select(p => p.Name))), parameters);
                }
            }
            return result;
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

    public class DeleteService : IDeleteService
    {
        public IOperationResult Delete(Context ctx, BusinessInfo businessInfo, object[] pkIds)
        {
            DynamicObjectType type = businessInfo.GetDynamicObjectType();
            List<SqlParam> parameters = pkIds.Select((pk, i) => new SqlParam("@pk" + i, DbType.Object, pk)).ToList();
            DBUtils.Execute(ctx, string.Format("DELETE FROM {0} WHERE {1} IN ({2})", type.TableName, type.PrimaryKey.ColumnName,
                string.Join(",", parameters.Select(p => p.Name))), parameters);
            return new OperationResult();
        }
    }
}
