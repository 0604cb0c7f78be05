/*
 * Lists the base data records of one form that the current organization created and uses but that
 * are not yet allocated to the organizations chosen in the report filter.
 * BuilderReportSqlAndTempTable reads the form id and options from the report's custom parameters
 * and loads the form metadata. It then either creates only an empty result table or fills one
 * through one of three SQL builders, and GetReportHeaders must describe the same columns. Each
 * builder pairs every candidate record with every target organization and keeps the pairs where no
 * record with the same master id exists in that organization. The selected organizations travel as
 * one table-valued parameter parsed from the comma-separated filter string.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Metadata.Util;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata.QueryElement;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.ServicePlugIn.Organization
{
    /// <summary>
    /// 未分配查询服务端插件
    /// </summary>
    [Description("未分配查询服务端插件")]
    public class QueryUnAllocatedBDRptServicePlugin : SysReportBaseService
    {
        /// <summary>
        /// Chooses how the result table named tableName is made. An empty filter string means no
        /// organization is chosen, so only an empty table is created; otherwise the table is filled
        /// by a SELECT INTO, or by a CREATE followed by an INSERT. The base call runs last, once
        /// the table exists in every branch.
        /// </summary>
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            // OpenParameter must be present and carry needAllocatingBD, the id of the form whose
            // records are listed; a missing key makes the dictionary indexer throw
            // KeyNotFoundException.
            string needAllocatingBD = ((filter.CustomParams["OpenParameter"] as Dictionary<string, object>)["needAllocatingBD"]) as string;
            IMetaDataService service = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata formMetadata = service.Load(base.Context, needAllocatingBD, true) as FormMetadata;
            Kingdee.BOS.Core.Metadata.BusinessInfo businessInfo = formMetadata.BusinessInfo;
            Form form = formMetadata.BusinessInfo.GetForm();
            List<ColumnField> lstSelectColumns = new List<ColumnField>();
            // Without a column list the empty list stands, so every later step uses the fixed
            // column set.
            if (filter.CustomParams.ContainsKey("lstSelectColumns"))
            {
                lstSelectColumns = (List<ColumnField>)filter.CustomParams["lstSelectColumns"];
            }

            // A blank filter string cannot be parsed by GetOrgIdsParam, so no query runs here and
            // the report gets an empty table whose columns match GetReportHeaders.
            if (string.IsNullOrWhiteSpace(filter.FilterParameter.FilterString))
            {
                if (lstSelectColumns.Count > 0)
                {
                    // A caller-supplied column list defines the table, so the columns the headers
                    // name exist even before any organization is chosen.
                    this.CreateTmpTables(businessInfo, tableName, lstSelectColumns);
                }
                else
                {
                    this.CreateTmpTables(form, tableName);
                }
            }
            else
            {
                Dictionary<string, object> objDic = filter.CustomParams["OpenParameter"] as Dictionary<string, object>;
                // Without a datas entry the candidates come from the form's own table or from the
                // reFilter subquery, and the table is created by SELECT INTO together with any
                // selected extra columns.
                if (!filter.CustomParams.ContainsKey("datas"))
                {
                    this.GenUnAllocatedDatas(businessInfo, form, filter, tableName, objDic, lstSelectColumns);
                }
                else
                {
                    // datas is read as an array of primary key values. An empty array takes the
                    // kept path that ignores the column list, while a non-empty array limits the
                    // report to those records and uses the control-policy query.
                    object datas; filter.CustomParams.TryGetValue("datas", out datas);
                    object[] parentIds = datas as object[];
                    if (parentIds.Length == 0)
                    {
                        this.GenUnAllocatedDatas(businessInfo, form, filter, tableName, objDic);
                    }
                    else
                    {
                        this.GenUnAllocatedDatas(businessInfo, form, filter, tableName, parentIds);
                    }
                }
            }
            base.BuilderReportSqlAndTempTable(filter, tableName);
        }

        /// <summary>
        /// Builds the column headers. With a column list each column is added under its RealKey
        /// with its own caption and type. Otherwise the four fixed fields are added only when the
        /// form defines all four, so a form lacking any of them gets a header with no children.
        /// </summary>
        public override ReportHeader GetReportHeaders(IRptParams filter)
        {
            List<ColumnField> lstSelectColumns = new List<ColumnField>();
            if (filter.CustomParams.ContainsKey("lstSelectColumns"))
            {
                lstSelectColumns = (List<ColumnField>)filter.CustomParams["lstSelectColumns"];
            }

            ReportHeader header = new ReportHeader();

            if (lstSelectColumns.Count > 0)
            {
                for (int i = 0; i < lstSelectColumns.Count; i++)
                {
                    header.AddChild(lstSelectColumns[i].RealKey, lstSelectColumns[i].Caption, lstSelectColumns[i].ColType, true);
                }
            }
            else
            {
                // Without a column list the form metadata is loaded the same way as in
                // BuilderReportSqlAndTempTable to find the fixed fields.
                string needAllocatingBD = ((filter.CustomParams["OpenParameter"] as Dictionary<string, object>)["needAllocatingBD"]) as string;
                IMetaDataService service = ServiceHelper.GetService<IMetaDataService>();
                FormMetadata formMetadata = service.Load(base.Context, needAllocatingBD, true) as FormMetadata;
                BusinessInfo businessInfo = formMetadata.BusinessInfo;

                Field orgField = businessInfo.GetField("FUseOrgId");
                Field numberField = businessInfo.GetField("FNumber");
                Field nameField = businessInfo.GetField("FName");
                Field creatOrgField = businessInfo.GetField("FCreateOrgId");

                // These keys match the fixed result columns, which hold the organization names and
                // the record number and name; FPkId and the organization id columns get no header.
                if (orgField != null && numberField != null && nameField != null && creatOrgField != null)
                {
                    header.AddChild("FUseOrgId", orgField.Name);
                    header.AddChild("FNumber", numberField.Name);
                    header.AddChild("FName", nameField.Name);
                    header.AddChild("FCreateOrgId", creatOrgField.Name);
                }
            }
            return header;
        }

        //第一次进来：根据条件组织临时数据
        private void CreateTmpTables(Form form, string tableName)
        {
            // Creates the fixed-layout table that both the kept SELECT INTO path and the INSERT
            // path fill. FPkId is varchar(36) when the form's key is a GUID and int otherwise, so
            // it matches the source key. FCreateOrgId and FUseOrgId hold organization names, while
            // FCreateOrg and FUseOrg hold their ids.
            string tmpSql;
            if (form.PkFieldType == EnumPkFieldType.Uniqueidentifier)
            {
                tmpSql = "Create table {0} (FPkId varchar(36), FNumber varchar(255), FName nvarchar(255), FCreateOrgId nvarchar(255), FUseOrgId nvarchar(255), FCreateOrg int,FUseOrg int, FIDENTITYID int)";
            }
            else
            {
                tmpSql = "Create table {0} (FPkId int, FNumber varchar(255), FName nvarchar(255), FCreateOrgId nvarchar(255), FUseOrgId nvarchar(255), FCreateOrg int,FUseOrg int, FIDENTITYID int)";
            }
            DBUtils.Execute(base.Context, string.Format(tmpSql, tableName));
        }
        //第一次进来：查询列--根据条件组织临时数据
        private void CreateTmpTables(BusinessInfo businessInfo, string tableName, List<ColumnField> lstSelectColumns)
        {
            // Creates the table from the selected columns, each named by its RealKey. A base data
            // column ends up holding the looked-up display text, so its SQL type comes from the
            // display field on the referenced form and not from the id field.
            StringBuilder strFields = new StringBuilder();
            foreach (ColumnField column in lstSelectColumns)
            {
                string colKey = column.RealKey;
                Field colField = businessInfo.GetField(colKey);
                if (colField is BaseDataField)
                {
                    BaseDataField bdField = (BaseDataField)colField;
                    string bdFormId = bdField.LookUpObject.FormId;
                    IMetaDataService service = ServiceHelper.GetService<IMetaDataService>();
                    FormMetadata formMetadata = service.Load(base.Context, bdFormId, true) as FormMetadata;
                    Kingdee.BOS.Core.Metadata.BusinessInfo bdFormBizInfo = formMetadata.BusinessInfo;
                    string displayKey = GetDisplayKey(column.Key);    //由于多语言是在同一个表上，故不过滤语言
                    // A key with no dot names the base data field itself, so the field's name
                    // property supplies the displayed text.
                    if (string.IsNullOrEmpty(displayKey))
                    {
                        displayKey = bdField.NameProperty.Key;
                    }
                    colField = bdFormBizInfo.GetField(displayKey);
                }

                strFields.AppendFormat("{0} {1},", colKey, GetDbStatement(colField));
            }

            // Each column definition ends in a comma, which the trailing FIDENTITYID column
            // closes. For example, two text columns without Editlen give "CREATE TABLE t ( FA
            // VARCHAR(50) DEFAULT(''),FB NVARCHAR(50) DEFAULT(''), FIDENTITYID int )".
            string tmpSql = string.Format("CREATE TABLE {0} ( {1} FIDENTITYID int )", tableName, strFields.ToString());
            DBUtils.Execute(base.Context, tmpSql);
        }

        /// <summary>
        /// Returns the segment after the last dot of a dotted column key, or an empty string when
        /// the key has no dot. For example, "FMaterialId.FNumber" splits into two parts and yields
        /// "FNumber", while "FMaterialId" yields "". An empty key also yields "", because Split
        /// returns one element.
        /// </summary>
        private string GetDisplayKey(string columnFieldKey)
        {
            string displayKey = string.Empty;
            string[] keyLevels = columnFieldKey.Split('.');
            //第二回开始
            if (keyLevels.Count() > 1)
            {
                // 目标displayKey
                displayKey = keyLevels[keyLevels.Count() - 1];
            }

            return displayKey;
        }
        //第二次进来 有条件筛选
        private void GenUnAllocatedDatas(BusinessInfo businessInfo, Form form, IRptParams filter, string tableName, Dictionary<string, object> objDic, List<ColumnField> lstSelectColumns)
        {
            // 常规列表SQL（高级版）功能新增：如果传入原始SQL文，用其代替列表头部分构造的SQL
            string filterSql = null;
            // Fills the table with one SELECT INTO that includes the selected extra columns. The
            // organization ids are passed as the @FORGIDS parameter, and that parameter name is
            // placed into the SQL text by the builder.
            if (filter.CustomParams.ContainsKey("reFilter"))
            {
                filterSql = filter.CustomParams["reFilter"].ToString();
            }
            // The reFilter query is wrapped in parentheses so it can stand where a table name goes
            // and take the alias T0. It must therefore return every base-table column the query
            // reads.
            string sql = this.GetSql(businessInfo, form, tableName, OrgIdsParamName, filterSql == null ? businessInfo.RootTable.Entity.TableName : string.Format("({0})", filterSql), lstSelectColumns);
            DBUtils.Execute(base.Context, sql, this.GetOrgIdsParam(filter));
        }

        // lstSelectColumns与businessInfo结合，构造filterSql的SQL语句
        private string GetSql(BusinessInfo businessInfo, Form @form, string tableName, string orgs, string filterSql, List<ColumnField> lstSelectColumns)
        {
            // Builds the SELECT INTO that creates and fills tableName. A record qualifies only if
            // it is approved (document status C) and not forbidden (forbid status A), each test
            // applying only when the form has that field. It must also be created by the current
            // organization and used by that same organization.
            BillStatusField billStatusField = businessInfo.GetBillStatusField();
            BillStatusField ctrlStatusField = businessInfo.GetField("FForbidStatus") as BillStatusField;
            string filterStatus = string.Empty;
            if (billStatusField != null)
            {
                filterStatus += string.Format(" AND T0.{0} = 'C' ", billStatusField.FieldName);
            }
            if (ctrlStatusField != null)
            {
                filterStatus += string.Format(" AND T0.{0} = 'A' ", ctrlStatusField.FieldName);
            }

            Field createOrgField = businessInfo.GetField(@form.CreateOrgFieldKey);
            Field useOrgField = businessInfo.GetField(@form.UseOrgFieldKey);
            Field nameField = businessInfo.GetField(@form.NameFieldKey);
            Field numberField = businessInfo.GetField(@form.NumberFieldKey);
            string pkFieldName = @form.PkFieldName;
            string masterPKFieldName = @form.MasterPKFieldName;
            string numberFieldName = numberField.FieldName;
            string nameFieldName = nameField.FieldName;
            string createOrgFieldName = createOrgField.FieldName;
            string useOrgFieldName = useOrgField.FieldName;

            #region 组装SQL语句
            //查询列加入默认列
            List<string> lstDefaultColumn = new List<string>() { masterPKFieldName, useOrgFieldName, pkFieldName, numberFieldName, nameFieldName, createOrgFieldName, "FORGID", "FPkId" };
            // strField1 collects the extra raw columns for the innermost and outermost selects.
            // strField2 collects the expressions for the middle select, and strLeftJoinSql the
            // joins those expressions need. leftJoinIndex numbers the join aliases ExT0, ExT1 and
            // so on.
            string strField1 = string.Empty;
            string strField2 = string.Empty;
            string strLeftJoinSql = string.Empty;
            int leftJoinIndex = 0;

            foreach (ColumnField column in lstSelectColumns)
            {
                string key = column.RealKey;
                // Columns the fixed part of the query already produces are skipped, compared
                // without case, so that no column name appears twice in the SELECT INTO.
                bool isContain = ListContainsStringIgnoreCase(lstDefaultColumn, key);
                if (isContain) continue; //包含则不做处理

                // The raw column always passes through the innermost select, even for base data,
                // because the lookup join matches on T0 and that key.
                strField1 += ",T0." + key;

                Field colField = businessInfo.GetField(key);
                // A field that is not base data is passed on unchanged in the middle select.
                if (!(colField is BaseDataField))
                {
                    strField2 += ",T0." + key;
                }
                else
                {
                    BaseDataField bdField = (BaseDataField)colField;
                    string bdFormId = bdField.LookUpObject.FormId;
                    IMetaDataService service = ServiceHelper.GetService<IMetaDataService>();
                    FormMetadata formMetadata = service.Load(base.Context, bdFormId, true) as FormMetadata;
                    Kingdee.BOS.Core.Metadata.BusinessInfo bdFormBizInfo = formMetadata.BusinessInfo;
                    string displayKey = GetDisplayKey(column.Key);
                    if (string.IsNullOrEmpty(displayKey))
                    {
                        displayKey = bdField.NameProperty.Key;
                    }
                    colField = bdFormBizInfo.GetField(displayKey);
                    // Multi-language display fields live in the lookup table's _L companion, so a
                    // lookup table T_X becomes T_X_L.
                    string lookUpTable = bdField.LookUpObject.TableName;
                    if (colField is MultiLangTextField)
                    {
                        lookUpTable = string.Format("{0}_L", lookUpTable);  //取多语言数据
                    }

                    // The lookup subquery selects the referenced form's key and display field
                    // through the platform's list SQL builder, so the join below compares T0 and
                    // the column key with that key.
                    string pkKey = bdFormBizInfo.RootTable.Entity.EntryPkFieldName;
                    var selector = new SqlBuilderParameter
                    {
                        SelectedFieldKeys = new List<string>
                        {
                            pkKey, displayKey
                        }
                    };
                    var queryInfo = new QueryInfo(bdFormBizInfo);
                    ListSqlBuilderDirectSQL directbuilder = new ListSqlBuilderDirectSQL(base.Context, queryInfo, selector);
                    //SQL
                    string lookUpTableSql = directbuilder.BuildSqlForQuery();

                    // If the builder returns no SQL, a direct locale-filtered query on an _L table
                    // is the fallback. For any other table name the raw id column is kept and no
                    // join is added. The checks also exclude an empty table name, which the
                    // formatting above would turn into "_L" alone.
                    if (string.IsNullOrEmpty(lookUpTableSql))
                    {
                        if (lookUpTable != "" && lookUpTable != "_L" && lookUpTable.Contains("_L"))
                        {
                            lookUpTableSql = string.Format("select {0},{1} from {2} where FLocaleId={3}", pkKey, displayKey, lookUpTable, base.Context.UserLocale.LCID);
                        }
                        else
                        {
                            //表头基础资料
                            strField2 += ",T0." + key;
                            continue;
                        }
                    }

                    //左关联
                    strField2 += string.Format(",ExT{0}.{1} as {2}", leftJoinIndex, displayKey, key);
                    strLeftJoinSql += string.Format(" left join ({0}) ExT{1} on T0.{2}=ExT{1}.{3}", lookUpTableSql, leftJoinIndex, key, pkKey);
                    // Incremented only when a join is added, so the aliases stay consecutive and
                    // unique within one query.
                    leftJoinIndex++;
                }
            }

            // Placeholders: {0} base table, {1} master id, {2} using org, {3} key, {4} number, {5}
            // name, {6} creating org, {7} result table, {8} fidentityid expression, {9} org
            // parameter, {10} current org, {11} locale, {12} status filter, {13} source, {14}–{16}
            // extras and joins. KSQL_SEQ from the base service is filled with organization-name
            // and number ordering. The comma join with T1 pairs each record with each selected
            // organization. The final left join with the null test keeps only pairs where that
            // organization has no record with the same master id.
            string sql = string.Format(
                    @"SELECT FPkId, FNumber, FName, fcreateorgid, fuseorgid, fcreateorg, fuseorg, fidentityid {14} INTO {7}
                                        FROM (
                                                    SELECT T0.FPkId, 
                                                            T0.FNumber,
                                                            T0.FName,
                                                            T1_L.FName FCreateOrgId,
                                                            T2_L.FName as FUseOrgId,
                                                            T0.FCreateOrgId as FCreateOrg,
                                                            T0.FORGID as FUseOrg 
                                                            {15},
                                                            {8} 
                                                    FROM (
                                                            SELECT  T0.{3} as FPkId,
                                                                    T0.{4} as FNumber,
                                                                    T0_L.{5} as FName, 
                                                                    T0.{6} as FCreateOrgId,
                                                                    T1.FORGID,
                                                                    T0.{1} as FMasterId, 
                                                                    T0.{2} as FBillUserOrgId
                                                                    {14} 
                                                            FROM {13} T0 left join {0}_L T0_L on T0.{3} = T0_L.{3} and T0_L.FLOCALEID = {11}
                                                                , (select FORGID from T_ORG_ORGANIZATIONS where FORGID in(SELECT FID FROM TABLE(fn_StrSplit({9},',',1)))) T1
                                                            WHERE T0.{6} = {10} 
                                                                    AND T0.{2} = T0.{6} 
                                                                    {12}
                                                        ) T0 
                                                             left join T_ORG_ORGANIZATIONS_L T1_L on T1_L.FORGID = T0.FCreateOrgId AND T1_L.FLOCALEID = {11}
                                                             left join T_ORG_ORGANIZATIONS_L T2_L on T2_L.FORGID = T0.FORGID AND T2_L.FLOCALEID = {11}
                                                             {16}
                                                             left join {0} T1 on T0.FMasterId = T1.{1} and T0.FORGID = T1.{2} 
                                                    WHERE T1.{1} is null
                                            )T0", businessInfo.RootTable.Entity.TableName
                                              , masterPKFieldName
                                              , useOrgField.FieldName
                                              , pkFieldName
                                              , numberField.FieldName
                                              , nameField.FieldName
                                              , createOrgField.FieldName
                                              , tableName
                                              , string.Format(KSQL_SEQ, " T2_L.FName, T0.FNumber "),
                                              orgs
                                              , base.Context.CurrentOrganizationInfo.ID
                                              , base.Context.UserLocale.LCID
                                              , filterStatus
                                              , filterSql
                                              , strField1
                                              , strField2
                                              , strLeftJoinSql
                );
            #endregion

            return sql;
        }

        /// <summary>
        /// Linear search using ordinal case-insensitive equality; an empty list returns false.
        /// </summary>
        private bool ListContainsStringIgnoreCase(List<string> lstColumn, string key)
        {
            bool containsStringIgnoreCase = false;
            foreach (string str in lstColumn)
            {
                if (str.Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    containsStringIgnoreCase = true;
                    break;
                }
            }
            return containsStringIgnoreCase;
        }

        /// <summary>
        /// Maps a field's storage type to a column definition for CREATE TABLE. Text columns use
        /// the field's Editlen property when it is set and otherwise 50 characters; for nvarchar a
        /// length of zero or less also falls back to 50. Any storage type not listed becomes
        /// NVARCHAR(50). The property value is unboxed as int, so Editlen must be stored as an int.
        /// </summary>
        private string GetDbStatement(Field field)
        {
            string statement = string.Empty;
            switch (field.FieldType)
            {
                case SqlStorageType.Sqlvarchar:
                    object editlen = PropertyUtil.GetPropertyValue(field, "Editlen");   // 字段属性必须写Editlen，小写的editlen不能解析
                    if (editlen != null)
                    {
                        statement = string.Format("VARCHAR({0}) DEFAULT('')", (int)editlen);
                    }
                    else
                    {
                        statement = "VARCHAR(50) DEFAULT('')";
                    }
                    break;
                case SqlStorageType.Sqlnvarchar:
                    object nameEditlen = PropertyUtil.GetPropertyValue(field, "Editlen");   // 字段属性必须写Editlen，小写的editlen不能解析
                    if (nameEditlen != null && (int)nameEditlen > 0)
                    {
                        int length = (int)nameEditlen;
                        if (length == 0)
                        {
                            length = 255;
                        }
                        statement = string.Format("NVARCHAR({0}) DEFAULT('')", length);
                    }
                    else
                    {
                        statement = "NVARCHAR(50) DEFAULT('')";
                    }
                    break;
                case SqlStorageType.SqlDatetime:

                    statement = "DATETIME";
                    break;
                case SqlStorageType.SqlInt:
                    statement = "INT DEFAULT(0)";
                    break;
                case SqlStorageType.SqlDecimal:
                    statement = "DECIMAL(23,10) DEFAULT(0)";
                    break;
                case SqlStorageType.SqlBigInt:
                    statement = "BIGINT DEFAULT(0)";
                    break;
                default:
                    statement = "NVARCHAR(50) DEFAULT('')";
                    break;
            }
            return statement;

        }

        //第三次进来 单据转换来的
        private void GenUnAllocatedDatas(BusinessInfo businessInfo, Form form, IRptParams filter, string tableName, object[] parentIds)
        {
            // Path for records passed in through datas. The fixed-layout table is created first
            // because the INSERT that follows needs an existing table whose column order matches
            // its select list.
            this.CreateTmpTables(form, tableName); //创建临时表
            this.FillTmpTables(businessInfo, form, filter, tableName, parentIds);  //填充临时表
        }
        //第三次进来：给临时表填充基础资料数据
        private void FillTmpTables(BusinessInfo businessInfo, Form form, IRptParams filter, string tableName, object[] parentIds)
        {
            // Parameters and SQL are built separately. The SQL refers to @IDS, @FLOCALEID,
            // @FBASEDATATYPEID and the organization parameter by name, so the four entries must
            // keep those names.
            SqlParam[] paramValues = this.GetParams(form, filter, parentIds);
            string sql = this.GetSql(businessInfo, form, filter, tableName);
            DBUtils.Execute(base.Context, sql, paramValues);
        }
        //第三次进来：给临时表填充基础资料数据--组织参数
        private SqlParam[] GetParams(Form form, IRptParams filter, object[] parentIds)
        {
            // @IDS carries the record keys as a varchar table for GUID keys and as an int table
            // otherwise, matching the key type. @FBASEDATATYPEID is the form id, compared with the
            // control policy's base data type.
            SqlParam[] paramValues = new SqlParam[4];
            if (form.PkFieldType == EnumPkFieldType.Uniqueidentifier)
            {
                paramValues[0] = new SqlParam("@IDS", KDDbType.udt_varchartable, parentIds);
            }
            else
            {
                paramValues[0] = new SqlParam("@IDS", KDDbType.udt_inttable, parentIds);
            }
            // The user's locale picks the language of the record and organization names.
            paramValues[1] = new SqlParam("@FLOCALEID", KDDbType.Int32, base.Context.UserLocale.LCID);
            paramValues[2] = new SqlParam("@FBASEDATATYPEID", KDDbType.String, form.Id);
            paramValues[3] = this.GetOrgIdsParam(filter);
            return paramValues;
        }

        //所选组织：过滤串中逗号分隔的组织内码，作为参数
        private const string OrgIdsParamName = "@FORGIDS";

        private SqlParam GetOrgIdsParam(IRptParams filter)
        {
            return new SqlParam(OrgIdsParamName, KDDbType.udt_inttable, filter.FilterParameter.FilterString.Split(',').Select(orgId => (object)long.Parse(orgId)).ToArray());
        }
        //第三次进来：给临时表填充基础资料数据--SQL
        private string GetSql(Kingdee.BOS.Core.Metadata.BusinessInfo businessInfo, Form form, IRptParams filter, string tableName)
        {
            // The third fn_StrSplit argument is 1 for integer keys and 2 for GUID keys, chosen by
            // the same test that sets the @IDS type in GetParams.
            string checkAllExist = "1";
            if (form.PkFieldType == EnumPkFieldType.Uniqueidentifier)
            {
                checkAllExist = "2";
            }
            // Uses the same status filter as the other builders: approved records and, where the
            // form has a forbid status, only those that are not forbidden.
            BillStatusField billStatusField = businessInfo.GetBillStatusField();
            BillStatusField ctrlStatusField = businessInfo.GetField("FForbidStatus") as BillStatusField;
            string filterStatus = string.Empty;
            if (billStatusField != null)
            {
                filterStatus += string.Format(" AND T0.{0} = 'C' ", billStatusField.FieldName);
            }
            if (ctrlStatusField != null)
            {
                filterStatus += string.Format(" AND T0.{0} = 'A' ", ctrlStatusField.FieldName);
            }

            Field createOrgField = businessInfo.GetField(@form.CreateOrgFieldKey);
            Field useOrgField = businessInfo.GetField(@form.UseOrgFieldKey);
            Field nameField = businessInfo.GetField(@form.NameFieldKey);
            Field numberField = businessInfo.GetField(@form.NumberFieldKey);
            // Inserts rows in the fixed table's column order, with {11} supplying the identity
            // value ordered by target organization name and number. Each listed record created and
            // used by the same organization is paired with each target organization of this form's
            // control policy from that creator that is also selected. Unlike the other builders,
            // the creator is not limited to the current organization. The anti-join on master id
            // drops allocated pairs. Locale tests in the WHERE clauses drop rows lacking names in
            // the user's locale.
            string sql = string.Format(@"
                    insert into {10} select T0.{3} as FPkId, T0.{4} as FNumber, T0.{5} as FName, T2.FName as FCreateOrgId, T3.FName as FUseOrgId, T0.{6} as FCreateOrg, T0.ORGID as FUseOrg, {11} from 
                    (
                        select T0.{1}, T0.{2}, T0.{3}, T0.{4}, T0.{5}, T2.FTARGETORGID as ORGID, T0.{6} from
                        (
                            select T0.{1}, T0.{2}, T0.{3}, T0.{4}, T0_L.{5}, T0.{6}  from 
                            {0} T0 left join 
                            {0}_L T0_L on T0.{3} = T0_L.{3} 
                            where EXISTS (SELECT 1 FROM TABLE(fn_StrSplit(@IDS,',',{9})) B WHERE B.FID=T0.{3}) and T0.{2} = T0.{6} and T0_L.FLOCALEID = @FLOCALEID {13}
                        ) T0,
                        {7} T1,
                        {8} T2
                        where T1.FBASEDATATYPEID = @FBASEDATATYPEID and T2.FTARGETORGID in(SELECT FID FROM TABLE(fn_StrSplit({14},',',1))) and T1.FCREATEORGID = T0.{6} and T1.FPOLICYID = T2.FPOLICYID
                    ) T0 left join
                    {0} T1 on T0.{1} = T1.{1} and T0.ORGID = T1.{2}
                    left join {12} T2 on T0.{6} = T2.ForgId
                    left join {12} T3 on T0.ORGID = T3.ForgId where T1.{1} is null  and T2.FLOCALEID = @FLOCALEID  and T3.FLOCALEID = @FLOCALEID order by T0.{4}",
                businessInfo.RootTable.Entity.TableName,
                form.MasterPKFieldName,
                useOrgField.FieldName,
                form.PkFieldName,
                numberField.FieldName,
                nameField.FieldName,
                createOrgField.FieldName,
                @"T_ORG_BDCtrlPolicy", "T_ORG_BDCtrlTOrgEntry",
                checkAllExist, tableName,
                string.Format(KSQL_SEQ, " T3.FName, T0." + numberField.FieldName + " "),
                "T_ORG_ORGANIZATIONS_L", filterStatus, OrgIdsParamName);
            return sql;
        }

        //保留处理方式
        private void GenUnAllocatedDatas(BusinessInfo businessInfo, Form form, IRptParams filter, string tableName, Dictionary<string, object> objDic)
        {
            // 常规列表SQL（高级版）功能新增：如果传入原始SQL文，用其代替列表头部分构造的SQL
            string filterSql = null;
            // Kept path used when datas is an empty array. It runs the same SELECT INTO as the
            // column-aware builder but with only the fixed columns, and ignores any selected
            // column list.
            if (filter.CustomParams.ContainsKey("reFilter"))
            {
                filterSql = filter.CustomParams["reFilter"].ToString();
            }
            string sql = this.GetSql(businessInfo, form, tableName, OrgIdsParamName, filterSql == null ? businessInfo.RootTable.Entity.TableName : string.Format("({0})", filterSql));
            DBUtils.Execute(base.Context, sql, this.GetOrgIdsParam(filter));
        }

        //保留处理方式
        private string GetSql(Kingdee.BOS.Core.Metadata.BusinessInfo businessInfo, Form @form, string tableName, string orgs, string filterSql)
        {
            // Builds the same query as the column-aware GetSql with only the fixed columns and no
            // lookup joins, and uses the same numbering for placeholders {0} to {13}.
            BillStatusField billStatusField = businessInfo.GetBillStatusField();
            BillStatusField ctrlStatusField = businessInfo.GetField("FForbidStatus") as BillStatusField;
            string filterStatus = string.Empty;
            if (billStatusField != null)
            {
                filterStatus += string.Format(" AND T0.{0} = 'C' ", billStatusField.FieldName);
            }
            if (ctrlStatusField != null)
            {
                filterStatus += string.Format(" AND T0.{0} = 'A' ", ctrlStatusField.FieldName);
            }

            Field createOrgField = businessInfo.GetField(@form.CreateOrgFieldKey);
            Field useOrgField = businessInfo.GetField(@form.UseOrgFieldKey);
            Field nameField = businessInfo.GetField(@form.NameFieldKey);
            Field numberField = businessInfo.GetField(@form.NumberFieldKey);

            string sql = string.Format(@"select FPkId, FNumber, FName, fcreateorgid, fuseorgid, fcreateorg, fuseorg, fidentityid into {7} from(
                    select T0.FPkId, T0.FNumber, T0.FName,T1_L.FName FCreateOrgId, T2_L.FName as FUseOrgId,T0.FCreateOrgId as FCreateOrg,T0.FORGID as FUseOrg, {8} from 
                    (
                        select T0.{1} as FMasterId, T0.{2} as FBillUserOrgId, T0.{3} as FPkId, T0.{4} as FNumber, T0_L.{5} as FName, T0.{6} as FCreateOrgId, T1.FORGID from 
                        {13} T0 left join 
                        {0}_L T0_L on T0.{3} = T0_L.{3} and T0_L.FLOCALEID = {11}
                        , (select FORGID from T_ORG_ORGANIZATIONS where FORGID in(SELECT FID FROM TABLE(fn_StrSplit({9},',',1)))) T1
                        where T0.{6} = {10} and T0.{2} = T0.{6} {12}
                    ) T0 left join
                    {0} T1 on T0.FMasterId = T1.{1} and T0.FORGID = T1.{2} 
                    left join T_ORG_ORGANIZATIONS_L T1_L on T1_L.FORGID = T0.FCreateOrgId AND T1_L.FLOCALEID = {11}
                    left join T_ORG_ORGANIZATIONS_L T2_L on T2_L.FORGID = T0.FORGID AND T2_L.FLOCALEID = {11} where T1.{1} is null) T0",
                businessInfo.RootTable.Entity.TableName,
                @form.MasterPKFieldName,
                useOrgField.FieldName,
                @form.PkFieldName,
                numberField.FieldName,
                nameField.FieldName,
                createOrgField.FieldName,
                tableName,
                string.Format(KSQL_SEQ, " T2_L.FName, T0.FNumber "),
                orgs,
                base.Context.CurrentOrganizationInfo.ID,
                base.Context.UserLocale.LCID,
                filterStatus, filterSql);
            return sql;
        }
    }
}
