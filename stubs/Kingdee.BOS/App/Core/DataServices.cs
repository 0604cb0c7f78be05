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
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core
{
    public class MetaDataService : IMetaDataService
    {
        /// <summary>the form descriptions: db/forms/ beside the program, a file for each form</summary>
        private static readonly string FormsFolder = Path.Combine(AppContext.BaseDirectory, "db", "forms");

        /// <summary>the ids of the described forms</summary>
        public IEnumerable<string> FormIds()
        {
            return Directory.GetFiles(FormsFolder, "*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(f => f);
        }

        public FormMetadata Load(Context ctx, string formId, bool isLoadTemplate = true)
        {
            string file = Path.Combine(FormsFolder, formId + ".json");
            if (!File.Exists(file) && IsExistMetaObjectType(ctx, formId, WarnObjectModelType))
            {
                DataRow row = MetaObject(ctx, formId).Rows[0];
                return new FormMetadata(new BusinessInfo(new List<Entity>(), null))
                {
                    PackageId = Convert.ToString(row["FPACKAGEID"]),
                    ISV = new ISV { Name = Convert.ToString(row["FSUPPLIERNAME"]) }
                };
            }
            if (!File.Exists(file))
            {
                // a form that no file describes: the platform answers null
                return null;
            }
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file)))
            {
                JsonElement form = document.RootElement;
                List<Entity> entities = new List<Entity>();
                foreach (JsonElement entityElement in form.GetProperty("entities").EnumerateArray())
                {
                    string parent = Text(entityElement, "parent");
                    entities.Add(LoadEntity(entityElement, entities.Count == 0 ? null : entities.FirstOrDefault(e => e.Key == parent) ?? entities[0]));
                    entities[entities.Count - 1].Seq = entities.Count - 1;
                }
                JsonElement billNo;
                string billNoKey = form.TryGetProperty("billNo", out billNo) ? billNo.GetString() : null;
                Form formElement = new Form { Name = new LocaleValue(Text(form, "name") ?? formId) };
                JsonElement links;
                if (form.TryGetProperty("links", out links))
                {
                    formElement.LinkSet = new LinkTableSet();
                    foreach (JsonElement link in links.EnumerateArray())
                    {
                        formElement.LinkSet.LinkEntitys.Add(new LinkEntity { ParentEntityKey = Text(link, "parentEntityKey"), TableName = Text(link, "table") });
                    }
                }
                return FormDescription.CreateMetadata(form, formId, new BusinessInfo(entities, billNoKey, formElement));
            }
        }

        /// <summary>the model type of a warn object's form</summary>
        private const int WarnObjectModelType = 1300;

        /// <summary>a form made at run time (a warn object's) stands in T_META_OBJECTTYPE</summary>
        public bool IsExistMetaObjectType(Context ctx, string formId, int modelTypeSubId)
        {
            return MetaObject(ctx, formId).Select("FMODELTYPESUBID=" + modelTypeSubId).Length > 0;
        }

        /// <summary>an empty form of the model type; a warn object's form holds a WarnForm</summary>
        public FormMetadata CreateFormTemplate(Context ctx, int modelTypeSubId, ISV isv)
        {
            FormMetadata metadata = new FormMetadata(new BusinessInfo(new List<Entity>(), null)) { ISV = isv };
            if (modelTypeSubId == WarnObjectModelType)
            {
                metadata.BusinessInfo.Elements.Add(new WarnForm());
            }
            return metadata;
        }

        /// <summary>stores a warn object's form in T_META_OBJECTTYPE and writes its values to standard error</summary>
        public void Save(Context ctx, FormMetadata metadata)
        {
            WarnForm form = (WarnForm)metadata.BusinessInfo.Elements[0];
            DBUtils.Execute(ctx, "INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPESUBID, FPACKAGEID, FSUPPLIERNAME) VALUES (@id, @type, @package, @isv)", new List<SqlParam>
            {
                new SqlParam("@id", DbType.String, form.Id), new SqlParam("@type", DbType.Int32, form.ModeTypeSubId),
                new SqlParam("@package", DbType.String, metadata.PackageId), new SqlParam("@isv", DbType.String, metadata.ISV.Name)
            });
            Func<List<PlugIn>, string> plugIns = list => string.Join(",", list.Select(p => p.ClassName + "#" + p.OrderId + (p.IsEnabled ? "" : "(off)")));
            Console.Error.WriteLine("MetaDataService.Save WarnForm id={0} dataSource={1} subsys={2} conditionForm={3} msgPlugins=[{4}] appPlugins=[{5}] editPlugins=[{6}] isv={7}",
                form.Id, form.DataSourceId, form.SubsysId, form.ConditionForm, plugIns(form.WarnMsgPlugins), plugIns(form.WarnAppPlugins), plugIns(form.WarnSolutionEditPlugins), metadata.ISV.Name);
        }

        public void DeleteWarnObject(Context ctx, string formId, ISV isv)
        {
            DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID=@id", new List<SqlParam> { new SqlParam("@id", DbType.String, formId) });
            Console.Error.WriteLine("MetaDataService.DeleteWarnObject id={0} isv={1}", formId, isv.Name);
        }

        private static DataTable MetaObject(Context ctx, string formId)
        {
            return DBUtils.ExecuteDataSet(ctx, "SELECT FMODELTYPESUBID, FPACKAGEID, FSUPPLIERNAME FROM T_META_OBJECTTYPE WHERE FID=@id", new List<SqlParam> { new SqlParam("@id", DbType.String, formId) }).Tables[0];
        }

        /// <summary>a model by its type: 780 is a write-back rule, read through the form description BF_WriteBackRule</summary>
        public object LoadByModelTypeId(Context ctx, string id, int modelTypeId, bool isLoadTemplate = true)
        {
            if (modelTypeId != 780)
            {
                throw new NotSupportedException("the stand-in loads no model of type " + modelTypeId);
            }
            DynamicObjectType type = Load(ctx, "BF_WriteBackRule").BusinessInfo.GetDynamicObjectType();
            DynamicObject rule = new ViewService().Load(ctx, new object[] { id }, type).FirstOrDefault();
            return rule == null ? null : new WriteBackRuleMetadata(new WriteBackRuleElement { Formula = Convert.ToString(rule["Formula"]) });
        }

        /// <summary>the copy of a form's metadata as an integrated bill is kept by the metadata store, outside the form
        /// descriptions here: the stand-in reports the call, and the copy keeps the form id that it was given</summary>
        public string CopyAndSaveIntegratedBill(Kingdee.BOS.Core.Objects.CreateIntegratedParam param)
        {
            Console.Error.WriteLine("MetaDataService.CopyAndSaveIntegratedBill billId={0} newFormId={1} fieldKeys={2}", param.BillId, param.NewFormId, string.Join(",", param.FieldKeys));
            return param.NewFormId;
        }

        /// <summary>an entity with its table and primary key (property Id); an entry is a collection property of the head
        /// (or of the entry that its parent names), whose column is the entry table's column that holds the head's key (fk).
        /// A base data field (ref) keeps the key in the property {property}_Id; where ref names a form, the object loaded
        /// through that form is in the property (ref true: a base data object that no form here describes, given or not at all).</summary>
        private static Entity LoadEntity(JsonElement element, Entity head)
        {
            string key = element.GetProperty("key").GetString();
            DynamicObjectType type = new DynamicObjectType(key, Text(element, "table"));
            type.PrimaryKey = type.RegisterProperty("Id", Text(element, "pk"));
            Entity entity = head == null ? new HeadEntity(key, type) : new EntryEntity(key, type);
            entity.Name = new LocaleValue(Text(element, "name") ?? key);
            foreach (JsonElement fieldElement in element.GetProperty("fields").EnumerateArray())
            {
                string column = Text(fieldElement, "column");
                JsonElement reference;
                bool isReference = fieldElement.TryGetProperty("ref", out reference) && reference.ValueKind != JsonValueKind.False;
                string referenceFormId = isReference && reference.ValueKind == JsonValueKind.String ? reference.GetString() : null;
                DynamicProperty refId = isReference ? type.RegisterProperty(Text(fieldElement, "property") + "_Id", column) : null;
                DynamicProperty property = type.RegisterProperty(Text(fieldElement, "property"), FormDescription.IsMultiLang(fieldElement) || isReference ? null : column);
                property.ReferenceFormId = referenceFormId;
                Field field = FormDescription.CreateField(fieldElement, Text(fieldElement, "key"), property, column, entity, refId);
                field.ListTabIndex = entity.Fields.Count;
                entity.Fields.Add(field);
            }
            if (head != null)
            {
                entity.EntryName = Text(element, "property");
                entity.DynamicProperty = head.DynamicObjectType.RegisterProperty(entity.EntryName, Text(element, "fk"), type);
            }
            return entity;
        }

        internal static string Text(JsonElement element, string name)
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

        /// <summary>the rows of the form's head that its filter keeps, with the fields that the selector names</summary>
        public DynamicObject[] Load(Context ctx, string formId, List<SelectorItemInfo> selector, OQLFilter filter)
        {
            return Load(ctx, ServiceHelper.GetService<IMetaDataService>().Load(ctx, formId).BusinessInfo, selector, filter);
        }

        /// <summary>the heads that the query's filter selects by the columns of the head or of one of its entries</summary>
        public DynamicObject[] Load(Context ctx, DynamicObjectType type, Kingdee.BOS.Core.SqlBuilder.QueryBuilderParemeter para)
        {
            return FormTables.Read(ctx, type, FormTables.KeysWhere(type, para.FilterClauseWihtKey), null).ToArray();
        }

        /// <summary>the row with the key, or null where the option says not to throw</summary>
        public DynamicObject LoadSingle(Context ctx, object pk, DynamicObjectType type, OperateOption option)
        {
            DynamicObject dataEntity = Load(ctx, new[] { pk }, type).FirstOrDefault();
            bool throwWhenNotFind;
            if (dataEntity == null && !(option != null && option.TryGetVariableValue(OperateOptionUtils.ThrowExceptionWhenNotFind, out throwWhenNotFind) && !throwWhenNotFind))
            {
                throw new KeyNotFoundException("no " + type.Name + " with key " + pk);
            }
            return dataEntity;
        }

        /// <summary>the row with the key that the filter keeps, or null</summary>
        public DynamicObject LoadSingle(Context ctx, object pk, BusinessInfo businessInfo, OQLFilter filter)
        {
            DynamicObjectType type = businessInfo.GetDynamicObjectType();
            return FormTables.Read(ctx, type, type.PrimaryKey.ColumnName + "=@pk AND " + Where(filter), new List<SqlParam> { new SqlParam("@pk", DbType.Object, pk) }).FirstOrDefault();
        }

        /// <summary>the filter's head items, each in parentheses</summary>
        private static string Where(OQLFilter filter)
        {
            List<string> items = (filter ?? new OQLFilter()).Where(f => !string.IsNullOrWhiteSpace(f.FilterString)).Select(f => "(" + f.FilterString + ")").ToList();
            return items.Count == 0 ? "1=1" : string.Join(" AND ", items);
        }

        /// <summary>the head rows that pass every filter text, with their entries; where selectors are given, as the platform
        /// loads only the key and the fields that they name: another field stays empty, and so does an entry of the head
        /// none of whose fields is named</summary>
        public DynamicObject[] Load(Context ctx, BusinessInfo businessInfo, List<SelectorItemInfo> selectors, OQLFilter filter)
        {
            DynamicObjectType type = businessInfo.GetDynamicObjectType();
            DynamicObject[] heads = FormTables.Read(ctx, type, Where(filter), new List<SqlParam>()).ToArray();
            foreach (Entity entity in businessInfo.Entrys.Where(e => selectors != null && (e.Seq == 0 || type.Properties.Contains(e.DynamicProperty))))
            {
                List<Field> unnamed = entity.Fields.Where(f => !selectors.Any(s => string.Equals(s.Key, f.Key, StringComparison.OrdinalIgnoreCase))).ToList();
                if (entity.Seq > 0 && unnamed.Count == entity.Fields.Count)
                {
                    foreach (DynamicObject head in heads)
                    {
                        ((DynamicObjectCollection)head[entity.EntryName]).Clear();
                    }
                    continue;
                }
                DynamicObject[] rows = heads.SelectMany(h => entity.Seq == 0 ? new[] { h } : (IEnumerable<DynamicObject>)h[entity.EntryName]).ToArray();
                foreach (Field field in unnamed)
                {
                    foreach (DynamicObject row in rows)
                    {
                        row[field.PropertyName] = null;
                        if (field is BaseDataField && ((BaseDataField)field).RefIDDynamicProperty != null)
                        {
                            row[((BaseDataField)field).RefIDDynamicProperty.Name] = null;
                        }
                    }
                }
            }
            return heads;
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

        /// <summary>the entities' own type tells the tables</summary>
        public IOperationResult Save(Context ctx, DynamicObject[] dataEntities)
        {
            foreach (DynamicObject dataEntity in dataEntities.Where(d => d.DynamicObjectType.TableName != null))
            {
                FormTables.Write(ctx, dataEntity.DynamicObjectType, dataEntity, null, null);
            }
            return new OperationResult();
        }

        public IOperationResult Save(Context ctx, BusinessInfo businessInfo, DynamicObject[] dataEntities, Kingdee.BOS.Orm.OperateOption option, string operationNumber)
        {
            return Save(ctx, businessInfo, dataEntities);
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
                FormTables.DeleteEntryRows(ctx, entry, keys, parameters);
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
                dataEntity.DataEntityState.FromDatabase = true;
                for (int i = 0; i < columns.Count; i++)
                {
                    dataEntity[columns[i].Name] = row[i] == DBNull.Value ? null : row[i];
                }
                foreach (DynamicProperty reference in type.Properties.Where(p => p.ReferenceFormId != null))
                {
                    object key = dataEntity[reference.Name + "_Id"];
                    DynamicObjectType referenceType = ServiceHelper.GetService<IMetaDataService>().Load(ctx, reference.ReferenceFormId).BusinessInfo.GetDynamicObjectType();
                    dataEntity[reference.Name] = key == null ? null : Read(ctx, referenceType, referenceType.PrimaryKey.ColumnName + "=@key",
                        new List<SqlParam> { new SqlParam("@key", DbType.Object, key) }).FirstOrDefault();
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
            if (headColumn == null)
            {
                // before any entry row is deleted, so that no new row gets the key of a row about to be rewritten
                SetNewKeys(ctx, type, new List<DynamicObject> { dataEntity });
            }
            string pkColumn = type.PrimaryKey.ColumnName;
            foreach (DynamicProperty reference in type.Properties.Where(p => p.ReferenceFormId != null && dataEntity[p.Name] is DynamicObject))
            {
                dataEntity[reference.Name + "_Id"] = ((DynamicObject)dataEntity[reference.Name])["Id"];
            }
            List<DynamicProperty> columns = type.Properties.Where(p => p.ColumnName != null && p.CollectionItemType == null && p != type.PrimaryKey).ToList();
            List<string> names = columns.Select(c => c.ColumnName).ToList();
            List<SqlParam> parameters = columns.Select((c, i) => new SqlParam("@p" + i, DbType.Object, ColumnValue(dataEntity, c.Name))).ToList();
            if (headColumn != null)
            {
                names.Add(headColumn);
                parameters.Add(new SqlParam("@head", DbType.Object, headKey));
            }
            parameters.Add(new SqlParam("@pk", DbType.Object, dataEntity["Id"]));
            string update = string.Format("UPDATE {0} SET {1} WHERE {2}=@pk", type.TableName,
                string.Join(",", names.Select((c, i) => c + "=" + parameters[i].Name)), pkColumn);
            bool stands = names.Count == 0
                ? DBUtils.ExecuteDataSet(ctx, string.Format("SELECT 1 FROM {0} WHERE {1}=@pk", type.TableName, pkColumn), parameters).Tables[0].Rows.Count > 0
                : DBUtils.Execute(ctx, update, parameters) > 0;
            if (!stands)
            {
                DBUtils.Execute(ctx, string.Format("INSERT INTO {0} ({1}) VALUES ({2})", type.TableName,
                    string.Join(",", names.Concat(new[] { pkColumn })), string.Join(",", parameters.Select(p => p.Name))), parameters);
            }
            foreach (DynamicProperty entry in Entries(type))
            {
                DeleteEntryRows(ctx, entry, "=@head", new List<SqlParam> { new SqlParam("@head", DbType.Object, dataEntity["Id"]) });
                foreach (DynamicObject entryRow in (DynamicObjectCollection)dataEntity[entry.Name])
                {
                    Write(ctx, entry.CollectionItemType, entryRow, entry.ColumnName, dataEntity["Id"]);
                }
            }
        }

        /// <summary>gives the rows without a key, and those of their entries, new keys from the sequence of their table: past
        /// every key that a row of the table holds, stored or about to be rewritten</summary>
        private static void SetNewKeys(Context ctx, DynamicObjectType type, List<DynamicObject> rows)
        {
            List<DynamicObject> newRows = rows.Where(r => IsEmptyKey(r["Id"])).ToList();
            if (newRows.Count > 0)
            {
                long past = rows.Select(r => long.TryParse(Convert.ToString(r["Id"]), out long key) ? key : 0).Max();
                new SequenceReader(ctx).AutoSetPrimaryKey(newRows, type, type.PrimaryKey.ColumnName, past);
            }
            foreach (DynamicProperty entry in Entries(type))
            {
                SetNewKeys(ctx, entry.CollectionItemType, rows.SelectMany(r => (DynamicObjectCollection)r[entry.Name]).ToList());
            }
        }

        /// <summary>deletes the rows of an entry whose head key meets the condition (e.g. " IN (@pk0)"), and first the rows
        /// of the entries below it</summary>
        internal static void DeleteEntryRows(Context ctx, DynamicProperty entry, string condition, List<SqlParam> parameters)
        {
            DynamicObjectType type = entry.CollectionItemType;
            string where = entry.ColumnName + condition;
            foreach (DynamicProperty subEntry in Entries(type))
            {
                DeleteEntryRows(ctx, subEntry, " IN (SELECT " + type.PrimaryKey.ColumnName + " FROM " + type.TableName + " WHERE " + where + ")", parameters);
            }
            DBUtils.Execute(ctx, "DELETE FROM " + type.TableName + " WHERE " + where, parameters);
        }

        /// <summary>
        /// a WHERE clause that selects a type's heads by a filter on the columns of the head or of one of its entries: the
        /// first table whose columns hold every column that the filter names
        /// </summary>
        internal static string KeysWhere(DynamicObjectType type, string filter)
        {
            List<DynamicObjectType> tables = new List<DynamicObjectType> { type };
            tables.AddRange(Entries(type).Select(e => e.CollectionItemType));
            Func<DynamicObjectType, HashSet<string>> columnsOf = t => new HashSet<string>(t.Properties.Select(p => p.ColumnName).Where(c => c != null)
                .Concat(Entries(type).Where(e => e.CollectionItemType == t).Select(e => e.ColumnName)), StringComparer.OrdinalIgnoreCase);
            HashSet<string> known = new HashSet<string>(tables.SelectMany(columnsOf), StringComparer.OrdinalIgnoreCase);
            List<string> named = SqlTranslator.Tokenize(filter).Where(t => t.Kind == SqlTranslator.TokenKind.Word && known.Contains(t.Text)).Select(t => t.Text).ToList();
            DynamicObjectType table = tables.FirstOrDefault(t => named.All(columnsOf(t).Contains));
            if (table == null)
            {
                throw new NotSupportedException("the filter names columns of more than one table of " + type.Name + ": " + filter);
            }
            string key = table == type ? type.PrimaryKey.ColumnName : Entries(type).First(e => e.CollectionItemType == table).ColumnName;
            return string.Format("{0} IN (SELECT {1} FROM {2} WHERE {3})", type.PrimaryKey.ColumnName, key, table.TableName, filter);
        }

        private static bool IsEmptyKey(object pk)
        {
            return pk == null || Convert.ToString(pk) == "0" || Convert.ToString(pk) == "";
        }

        /// <summary>a referenced base data object is stored by its key; an unset key (X_Id) is that of the object X</summary>
        private static object ColumnValue(DynamicObject dataEntity, string name)
        {
            object value = dataEntity[name];
            if (value == null && name.EndsWith("_Id", StringComparison.Ordinal))
            {
                value = dataEntity[name.Substring(0, name.Length - 3)];
            }
            DynamicObject reference = value as DynamicObject;
            return reference != null ? reference["Id"] : value;
        }
    }
}
