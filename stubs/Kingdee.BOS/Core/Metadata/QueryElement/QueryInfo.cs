// Stand-in for the Kingdee BOS platform: what can be queried of a form: a column of its tables for each field key.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.QueryElement
{
    /// <summary>a queryable key: the head's (t0) or an entry's (t1, t2, ...) column, or the column of a table_L</summary>
    public class SelectField
    {
        public SelectField(string key, string fullFieldName, Entity entity, bool multiLang)
        {
            Key = key;
            FieldName = key.Replace('.', '_');
            FullFieldName = fullFieldName;
            Entity = entity;
            MultiLang = multiLang;
        }

        public string Key { get; }

        /// <summary>the name of the column in the query's rows</summary>
        public string FieldName { get; }

        /// <summary>alias.column</summary>
        public string FullFieldName { get; }

        internal Entity Entity { get; }

        internal bool MultiLang { get; }

        public string GetSelectFieldNameNoAs()
        {
            return FullFieldName;
        }

        public string GetSelectFieldName()
        {
            return FullFieldName + " As " + FieldName;
        }
    }

    /// <summary>a flexible field's display property</summary>
    public class SelectFlexField : SelectField
    {
        public SelectFlexField(string key, string fullFieldName, Entity entity) : base(key, fullFieldName, entity, false)
        {
        }

        public bool IsDisplayProperty { get; set; }

        public string DispalyFieldName { get; set; }
    }

    public class QueryInfo
    {
        private readonly BusinessInfo _info;

        private readonly Dictionary<string, SelectField> _fields = new Dictionary<string, SelectField>(StringComparer.OrdinalIgnoreCase);

        /// <summary>each field of the head (t0) and of each entry (t1, ...); the head's key by its column, an entry's as entity_column</summary>
        public QueryInfo(BusinessInfo info)
        {
            _info = info;
            SelectRefFieldsMap = new Dictionary<string, List<SelectField>>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < info.Entrys.Count; i++)
            {
                Entity entity = info.Entrys[i];
                string alias = "t" + i;
                string pkKey = i == 0 ? entity.EntryPkFieldName : entity.Key + "_" + entity.EntryPkFieldName;
                _fields[pkKey] = new SelectField(pkKey, alias + "." + entity.EntryPkFieldName, entity, false);
                foreach (Field field in entity.Fields.Where(f => f.FieldName != null))
                {
                    bool multiLang = field is MultiLangTextField;
                    _fields[field.Key] = new SelectField(field.Key, (multiLang ? alias + "_L." : alias + ".") + field.FieldName, entity, multiLang);
                }
            }
        }

        public BusinessInfo BusinessInfo
        {
            get { return _info; }
        }

        /// <summary>the fields of the records that the base data fields refer to, by the field's key; the form descriptions name none</summary>
        public Dictionary<string, List<SelectField>> SelectRefFieldsMap { get; }

        public SelectField GetSelectField(string key)
        {
            SelectField field;
            return _fields.TryGetValue(key, out field) ? field : null;
        }

        /// <summary>the select list, the head's table with the entries and texts that the items name, and the filter as the WHERE</summary>
        internal QueryObject BuildQuery(Context ctx, IEnumerable<SelectorItemInfo> items, string filter)
        {
            List<string> select = new List<string>();
            HashSet<SelectField> used = new HashSet<SelectField>();
            foreach (SelectorItemInfo item in items)
            {
                SelectField field = GetSelectField(item.Key);
                if (field == null)
                {
                    throw new KeyNotFoundException("the form " + (_info.GetForm() == null ? "" : _info.GetForm().Id) + " has no field " + item.Key);
                }
                used.Add(field);
                select.Add(field.FullFieldName + " " + (item.Alias ?? field.FieldName));
            }
            Entity head = _info.Entrys[0];
            List<string> from = new List<string> { head.TableName + " t0" };
            for (int i = 0; i < _info.Entrys.Count; i++)
            {
                Entity entity = _info.Entrys[i];
                string alias = "t" + i;
                if (i > 0 && used.Any(f => f.Entity == entity))
                {
                    DynamicProperty entry = head.DynamicObjectType.Properties.First(p => p.CollectionItemType == entity.DynamicObjectType);
                    from.Add(string.Format("LEFT JOIN {0} {1} ON {1}.{2} = t0.{3}", entity.TableName, alias, entry.ColumnName, head.EntryPkFieldName));
                }
                if (used.Any(f => f.Entity == entity && f.MultiLang))
                {
                    from.Add(string.Format(CultureInfo.InvariantCulture, "LEFT JOIN {0}_L {1}_L ON {1}_L.{2} = {1}.{2} AND {1}_L.FLOCALEID = {3}",
                        entity.TableName, alias, entity.EntryPkFieldName, ctx.UserLocale.LCID));
                }
            }
            return new QueryObject
            {
                SQLSelect = string.Join(", ", select),
                SQLFrom = string.Join(" ", from),
                SQLWhere = filter
            };
        }
    }
}
