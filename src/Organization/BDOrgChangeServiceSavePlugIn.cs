/*
 * Runs the save step of a document that moves base data records from one organization to another.
 * For each change document, it loads the target form's metadata, raises the proxy's before-change
 * event and checks that the form's required keys are configured. It then branches on the form's
 * base-data strategy: Strategy2 rewrites records through SQL against a per-session work table, and
 * Strategy1 updates the organization columns directly and then re-resolves organization-dependent
 * lookup fields. Both branches read the work-table rows into changeInfoList and register change
 * entries in changeInfoDic. SaveCheckResult writes each outcome back onto its entry, and
 * AfterExecuteOperationTransaction turns the outcomes into operation results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Base.Organization.PlugIn;
using Kingdee.BOS.Core.Base.Organization.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.BaseService;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.BaseData;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;


namespace Kingdee.BOS.App.ServicePlugIn.Organization
{
    [Description("基础资料组织变更保存服务插件")]
    public class BDOrgChangeServiceSavePlugIn : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// Re-initialised for every change document in BeginOperationTransaction, because each
        /// document can target a different base data form.
        /// </summary>
        private ChangeOrgServicePlugInProxy proxy = new ChangeOrgServicePlugInProxy();

        /// <summary>
        /// Holds every work-table row read back by ChangeAllocateBD or ChangeShareBD; it is shared
        /// by all documents of one operation and is never cleared, so rows accumulate.
        /// </summary>
        private List<DynamicObject> changeInfoList = new List<DynamicObject>();

        /// <summary>
        /// Given the allocate-entry table name and the context in ChangeAllocateDBField before it
        /// resolves lookup fields.
        /// </summary>
        private ValueSetter valueSetter = new ValueSetter();

        /// <summary>
        /// Maps a change entry's Id to the entry itself, so that work-table rows (keyed by
        /// FEntryId) can be written back; Add throws if the same Id is registered twice in one
        /// operation.
        /// </summary>
        private Dictionary<string, DynamicObject> changeInfoDic = new Dictionary<string, DynamicObject>();

        /// <summary>
        /// Base name handed to DBUtils.CreateSessionTemplateTable; the SQL always uses the returned
        /// name.
        /// </summary>
        private const string TM_BAS_BISCHANGE = "TM_BAS_BISCHANGE";

        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            IMetaDataService serviceElement = ServiceHelper.GetService<IMetaDataService>();
            foreach (DynamicObject curBDOrgObj in e.DataEntitys)
            {
                // The "Base" reference carries the metadata object of the base data form being
                // changed; its Id is the form id loaded next.
                DynamicObject curBDMetaObj = curBDOrgObj["Base"] as DynamicObject;

                FormMetadata formMetadata = serviceElement.Load(this.Context, curBDMetaObj["Id"] as string) as FormMetadata;

                BusinessInfo bizInfo = formMetadata.BusinessInfo;

                proxy.InitProxy(bizInfo, this.BusinessInfo, this.Context, this.OperationResult);

                BeforeServiceOrgChangedArgs args = new BeforeServiceOrgChangedArgs(curBDOrgObj, bizInfo);
                proxy.FireBeforeServiceOrgChanged(args);

                // Cancellation from the before-change handler stops the loop, and returning here
                // also skips the base call at the end.
                e.CancelOperation = args.Cancel;
                if (args.Cancel)
                {
                    return;
                }

                // Throws a KDBusinessException before any SQL runs if a required form key is
                // missing.
                ValidateBusinessInfo(bizInfo);

                IOrganizationService orgService = ServiceHelper.GetService<IOrganizationService>();
                // Only Strategy2 and Strategy1 do any work; for any other strategy value no SQL
                // runs, and SaveCheckResult only re-applies earlier outcomes.
                Enu_BaseDataStrategyType strategyType = (Enu_BaseDataStrategyType)orgService.GetBaseDataType(this.Context, bizInfo.GetForm().Id);
                if (strategyType == Enu_BaseDataStrategyType.Strategy2)
                {
                    ChangeAllocateBD(curBDOrgObj, bizInfo);
                }
                else if (strategyType == Enu_BaseDataStrategyType.Strategy1)
                {
                    // ChangeShareBD must run first, because ChangeAllocateDBField reloads the
                    // records and expects them to already carry the new organization.
                    ChangeShareBD(curBDOrgObj, bizInfo);
                    //基础资料是共享分配的，要处理ILookUpField类型的字段
                    ChangeAllocateDBField(curBDOrgObj, bizInfo);
                }

                // Runs once per document over the whole accumulated changeInfoList; entries
                // handled in earlier iterations are simply rewritten with the same values.
                SaveCheckResult();

                AfterServiceOrgChangedArgs afterChangedArgs = new AfterServiceOrgChangedArgs(curBDOrgObj, bizInfo);
                proxy.FireAfterServiceOrgChanged(afterChangedArgs);
                e.CancelOperation = afterChangedArgs.Cancel;
                if (afterChangedArgs.Cancel)
                {
                    return;
                }
            }

            // Reached only when no document was cancelled by either event.
            base.BeginOperationTransaction(e);
        }

        /// <summary>
        /// Reloads every record named by the entry BaseIds, re-resolves the fields whose value
        /// depends on an organization, and saves the records through BusinessDataWriter.
        /// </summary>
        private void ChangeAllocateDBField(DynamicObject curBDOrgObj, BusinessInfo businessInfo)
        {
            valueSetter.AllocateTableName = "T_ORG_BASEDATAALLOCATEENTRY";
            valueSetter.CTX = this.Context;
            List<Field> fields = businessInfo.GetFieldList();
            List<string> ids = new List<string>();

            foreach (DynamicObject item in (DynamicObjectCollection)curBDOrgObj["ChangeBDEntity"])
            {
                // BaseId is the primary key of the base data record to move; the ids are passed to
                // the reader as objects.
                ids.Add(item["BaseId"].ToString());
            }
            using (BusinessDataReader reader = new BusinessDataReader(this.Context))
            {
                DynamicObject[] objs = reader.Load(ids.Cast<object>().ToArray(), businessInfo.GetDynamicObjectType());//循环获取已经替换好的对象
                List<ILookUpField> lookUpFields = new List<ILookUpField>();
                List<ItemClassField> itemClassFields = new List<ItemClassField>();
                foreach (Field field in fields)
                {
                    // Item class fields are tested first, so a field that passes both type tests
                    // goes only to itemClassFields, and only when it names an organization field.
                    if (field is ItemClassField)
                    {
                        ItemClassField itemClassField = (ItemClassField)field;
                        if (!string.IsNullOrWhiteSpace(itemClassField.OrgFieldKey))
                        {
                            itemClassFields.Add(itemClassField);
                        }
                    }
                    else if (field is ILookUpField)
                    {
                        ILookUpField iLookUpField = (ILookUpField)field;

                        // A lookup field is kept only when its lookup object uses an
                        // organization-separated strategy and names both an organization field and
                        // a master id field.
                        if (iLookUpField.LookUpObject != null
                            && BaseDataField.CheckOrgSeprStrategyType(iLookUpField.LookUpObject.StrategyType)
                            && !string.IsNullOrWhiteSpace(iLookUpField.LookUpObject.OrgFieldName)
                            && !string.IsNullOrWhiteSpace(iLookUpField.LookUpObject.MasterIdFieldName))
                        {
                            //共享基础资料和参考字段才处理
                            lookUpFields.Add(iLookUpField);
                        }
                    }
                }
                // Each reloaded record has its lookup fields handled first and its item class
                // fields second, both by the shared valueSetter.
                foreach (var obj in objs)//更新这个基础资料中共享关联的字段
                {
                    valueSetter.DealILookUpField(lookUpFields, obj, Context, businessInfo);
                    valueSetter.DealWithItemClassField(itemClassFields, obj, Context, businessInfo);
                }

                using (var writer = new BusinessDataWriter(this.Context))
                {
                    writer.Save(objs, null);
                }
            }
        }

        /// <summary>
        /// Each check raises a business exception with a localized message naming the missing
        /// setting; the master key check rejects whitespace-only values, while the other checks
        /// reject only null or empty ones.
        /// </summary>
        private void ValidateBusinessInfo(BusinessInfo businessInfo)
        {
            string createOrgFieldKey = businessInfo.GetForm().CreateOrgFieldKey;
            string mainTableName = businessInfo.RootTable.Entity.TableName;
            string masterPKFieldName = businessInfo.GetForm().MasterPKFieldName;
            string useOrgFieldKey = businessInfo.GetForm().UseOrgFieldKey;
            string numFieldName = businessInfo.GetForm().NumberFieldKey;
            string nameFieldName = businessInfo.GetForm().NameFieldKey;

            if (String.IsNullOrEmpty(createOrgFieldKey))
            {
                throw new Kingdee.BOS.KDBusinessException("####", ResManager.LoadKDString("请为该基础资料配置创建组织。", "002006030021102", SubSystemType.BASE));
            }
            if (String.IsNullOrEmpty(useOrgFieldKey))
            {
                throw new Kingdee.BOS.KDBusinessException("####", ResManager.LoadKDString("请为该基础资料配置使用组织。", "002006030021274", SubSystemType.BASE));
            }
            if (String.IsNullOrEmpty(mainTableName))
            {
                throw new Kingdee.BOS.KDBusinessException("####", ResManager.LoadKDString("请为该基础资料配置表。", "002006030021103", SubSystemType.BASE));
            }
            if (string.IsNullOrWhiteSpace(masterPKFieldName))
            {
                throw new Kingdee.BOS.KDBusinessException("####", ResManager.LoadKDString("请为该基础资料配置唯一标识字段名。", "002006030021275", SubSystemType.BASE));
            }
            if (String.IsNullOrEmpty(numFieldName))
            {
                throw new Kingdee.BOS.KDBusinessException("####", ResManager.LoadKDString("请为该基础资料配置编码字段。", "002006030021276", SubSystemType.BASE));
            }
            if (String.IsNullOrEmpty(nameFieldName))
            {
                throw new Kingdee.BOS.KDBusinessException("####", ResManager.LoadKDString("请为该基础资料配置名称字段。", "002006030021277", SubSystemType.BASE));
            }
        }

        /// <summary>
        /// Builds and runs one batch of SQL that repoints each listed record to the record with the
        /// same master id under the target organization, recording per-entry outcomes in the work
        /// table.
        /// </summary>
        private void ChangeAllocateBD(DynamicObject curBDOrgObj, BusinessInfo businessInfo)
        {
            IAllocationSettingService settingService = ServiceFactory.GetService<IAllocationSettingService>(this.Context);
            string formId = businessInfo.GetForm().Id;
            bool enabledAllocation = settingService.BaseDataIsEnabledVerAllocation(this.Context, formId);
            IAllocatedDataVerService svc = ServiceFactory.GetService<IAllocatedDataVerService>(this.Context);
            bool isEnabledVer = svc.IsEnabledVer(this.Context, formId, 2);

            AllocatedDataTableInfo tableInfo = null;
            bool hasVer = false;
            // hasVer is true only when versioned allocation is enabled, the version check passes
            // and the allocation table info names both a main table and an entry table.
            if (enabledAllocation)
            {
                if (isEnabledVer)
                {
                    IAllocationTableService service = ServiceFactory.GetService<IAllocationTableService>(this.Context);
                    tableInfo = service.GetTableInfo(this.Context, formId);
                    if (tableInfo != null
                        && !StringUtils.IsEmpty(tableInfo.MainTable)
                        && !StringUtils.IsEmpty(tableInfo.EntryTable))
                    {
                        hasVer = true;
                    }
                }
            }


            string createOrgFieldKey = businessInfo.GetForm().CreateOrgFieldKey;
            string mainTableName = businessInfo.RootTable.Entity.TableName;
            string masterPKFieldName = businessInfo.GetForm().MasterPKFieldName;
            string userOrgFieldKey = businessInfo.GetForm().UseOrgFieldKey;
            string userOrgFieldName = userOrgFieldKey;
            // userOrgFieldName falls back to the field key when the field is not found or has no
            // column name; only the versioned SQL uses it.
            if (!StringUtils.IsEmpty(userOrgFieldKey))
            {
                Field field = businessInfo.GetField(userOrgFieldKey);
                if (field != null && !StringUtils.IsEmpty(field.FieldName))
                {
                    userOrgFieldName = field.FieldName;
                }
            }
            Form form = businessInfo.GetForm();
            string pKFieldName = businessInfo.GetForm().PkFieldName;
            string numFieldName = businessInfo.GetForm().NumberFieldKey;
            string nameFieldName = businessInfo.GetForm().NameFieldKey;

            string documentStatusFilter = " 1 = 1 ";
            Field documentStatusField = businessInfo.GetField("FDocumentStatus");
            // Without a FDocumentStatus field, " 1 = 1 " keeps every row; with it, only rows whose
            // status column equals 'C' count as present under the target organization.
            if (documentStatusField != null)
            {
                documentStatusFilter = string.Format(" {0} = 'C' ", documentStatusField.FieldName);
            }

            string tm_BAS_BISChange = string.Empty;
            if (hasVer)
            {
                // FOID and FMID hold primary and master key values, so in the versioned path they
                // become BIGINT when the form's key type is Int or Long; the other paths always
                // use VARCHAR(36).
                string tableStructure = "(FEntryId VARCHAR(36) NOT NULL, FOID VARCHAR(36) NOT NULL, FMID VARCHAR(36) NOT NULL DEFAULT ' ', FORG INT NOT NULL DEFAULT 0, FISDEL CHAR(1) DEFAULT '0', FNUMBER NVARCHAR(255) NOT NULL DEFAULT ' ', FNAME NVARCHAR(255), FORGNAME NVARCHAR(80) NOT NULL DEFAULT ' ')";
                //注：对于bigint型主键兼容的临时处理，当为varchar时直接在SQL语句中写默认值' '
                if (form.PkFieldType == EnumPkFieldType.Int
                    || form.PkFieldType == EnumPkFieldType.Long)
                {
                    tableStructure = "(FEntryId VARCHAR(36) NOT NULL, FOID BIGINT NOT NULL DEFAULT 0, FMID BIGINT NOT NULL DEFAULT 0, FORG INT NOT NULL DEFAULT 0, FISDEL CHAR(1) DEFAULT '0', FNUMBER NVARCHAR(255) NOT NULL DEFAULT ' ', FNAME NVARCHAR(255), FORGNAME NVARCHAR(80) NOT NULL DEFAULT ' ')";
                }
                tm_BAS_BISChange = DBUtils.CreateSessionTemplateTable(this.Context, TM_BAS_BISCHANGE, tableStructure);
            }
            else
            {
                tm_BAS_BISChange = DBUtils.CreateSessionTemplateTable(this.Context, TM_BAS_BISCHANGE, "(FEntryId VARCHAR(36) NOT NULL, FOID VARCHAR(36) NOT NULL, FMID VARCHAR(36) NOT NULL DEFAULT ' ', FORG INT NOT NULL DEFAULT 0, FISDEL CHAR(1) DEFAULT '0', FNUMBER NVARCHAR(255) NOT NULL DEFAULT ' ', FNAME NVARCHAR(255), FORGNAME NVARCHAR(80) NOT NULL DEFAULT ' ')");
            }



            List<string> sqls = new List<string>();
            IDBService dbService = ServiceHelper.GetService<IDBService>();
            // The organization the records currently belong to; only records whose
            // use-organization column equals it are picked up.
            int fBChangeCOrgId = Convert.ToInt32(((DynamicObject)curBDOrgObj["BChangeCOrgId"])["Id"]);
            foreach (DynamicObject item in (DynamicObjectCollection)curBDOrgObj["ChangeBDEntity"])
            {
                // Registered before the SQL runs so that SaveCheckResult can later match
                // work-table rows back by FEntryId.
                changeInfoDic.Add(item["Id"].ToString(), item);

                string fId = item["BaseId"].ToString();
                long fAfterChangeId = (long)((DynamicObject)item["AfterChangeOrgId"])["Id"];
                // For each entry, copies the record with key BaseId, owned by the source
                // organization, into the work table as FOID/FMID/FNUMBER. It stores the target
                // organization as FORG and takes FNAME from the language table (left join, so it
                // may be null) and FORGNAME from the organization language table for the user's
                // LCID. Doubling single quotes lets the id sit inside a quoted literal. If no
                // organization name row exists for that locale, no row is inserted.
                sqls.Add(string.Format("INSERT {5} (FEntryId, FOID, FMID, FORG, FNUMBER, FNAME, FORGNAME) SELECT {12}, T1.{6},T1.{3}, {11} AS FORG,T1.{7},T3.{8},T2.FNAME FROM {0} T1 LEFT JOIN {0}_L T3 ON T3.FLOCALEID = {10} and T3.{6} = T1.{6} , {9} T2 WHERE T1.{1} = {2} AND T1.{6} = '{4}' AND T2.FORGID = {11} AND T2.FLOCALEID = {10} ", mainTableName, userOrgFieldKey, fBChangeCOrgId, masterPKFieldName, fId.Replace("'", "''"), tm_BAS_BISChange, pKFieldName, numFieldName, nameFieldName, "T_ORG_ORGANIZATIONS_L", Context.UserLocale.LCID, fAfterChangeId, item["Id"]));
            }

            // Marks a work row as failed (FISDEL '1') when its master id has no record under FORG
            // that passes the status filter.
            sqls.Add(string.Format("UPDATE {0} SET FISDEL = '1' WHERE FMID NOT IN (SELECT T1.FMID FROM {0} T1 INNER JOIN {1} T2 ON T1.FMID = T2.{2} AND T1.FORG = T2.{3} WHERE {6})", tm_BAS_BISChange, mainTableName, masterPKFieldName, userOrgFieldKey, "T_ORG_BASEDATAALLOCATEENTRY", businessInfo.GetForm().Id, documentStatusFilter));
            // Sets the create organization of main-table rows to the FORG of the non-deleted work
            // row sharing their master id.
            sqls.Add(string.Format("UPDATE {0} SET ({1}) = (SELECT T1.FORG FROM {2} T1 WHERE {0}.{3} = T1.FMID AND T1.FISDEL = '0')", mainTableName, createOrgFieldKey, tm_BAS_BISChange, masterPKFieldName));
            // Image columns of the root entity are collected so they can be copied from the
            // original record to the target one.
            string[] array = (from curField in businessInfo.RootTable.Entity.Fields
                              where curField is ImageField && !string.IsNullOrWhiteSpace(curField.FieldName)
                              select curField.FieldName).ToArray<string>();
            if ((array.Length) > 0)
            {
                // With image columns A and B, the join yields "A, B" for the SET list and, after
                // the "T1." prefix in the format, "T1.A, T1.B" for the select. This must run
                // before FOID is repointed below, because it joins on FOID as the original
                // record's key.
                sqls.Add(string.Format("update {0} set ({5}) = (SELECT T1.{6} FROM (SELECT * FROM {0}) T1 INNER JOIN (select * from {1} where FISDEL = '0') T2 ON T2.FOID = T1.{2} WHERE T2.FMID = {0}.{3} AND T2.FORG = {0}.{4} )", mainTableName, tm_BAS_BISChange, pKFieldName, masterPKFieldName, userOrgFieldKey, string.Join(", ", array), string.Join(", T1.", array)));
            }
            // After this, FOID of each non-deleted work row holds the primary key of the record
            // under the target organization, not the original one.
            sqls.Add(string.Format("UPDATE {0} SET (FOID) = (SELECT T1.{4} FROM {1} T1 WHERE {0}.FMID = T1.{2} AND {0}.FORG = T1.{3} AND {0}.FISDEL = '0')", tm_BAS_BISChange, mainTableName, masterPKFieldName, userOrgFieldKey, pKFieldName));

            //update entryTable
            if (!hasVer)
            {
                // Without versioning, allocate-entry rows of this form whose destination is now a
                // work row's FOID get their source and destination ids and organizations swapped.
                sqls.Add(string.Format("UPDATE {0} SET (FHEADSOURCEID, FSOURCEID, FDESTID, FSOURCEORGID, FDESTORGID) = (SELECT {0}.FDESTID, {0}.FDESTID, {0}.FSOURCEID, {0}.FDESTORGID, {0}.FSOURCEORGID FROM {2} T1  WHERE {0}.FDESTID = T1.FOID AND T1.FISDEL = '0' AND {0}.FFORMID = '{3}')", "T_ORG_BASEDATAALLOCATEENTRY", fBChangeCOrgId, tm_BAS_BISChange, businessInfo.GetForm().Id));
                // Then allocate-entry rows whose destination is any record with the work row's
                // master id take that FOID and FORG as their source.
                sqls.Add(string.Format("UPDATE {0} SET (FHEADSOURCEID, FSOURCEID, FSOURCEORGID) = (SELECT T1.FOID, T1.FOID, T1.FORG FROM {2} T1 inner join {4} T2 on T1.FMID = T2.{5} WHERE {0}.FDESTID = T2.{6} AND T1.FISDEL = '0' AND {0}.FFORMID = '{3}')", "T_ORG_BASEDATAALLOCATEENTRY", fBChangeCOrgId, tm_BAS_BISChange, businessInfo.GetForm().Id, mainTableName, masterPKFieldName, pKFieldName));
            }
            else
            {
                Dictionary<string, string> symbolMap = new Dictionary<string, string>();
                // The placeholders are replaced by plain string substitution in the two SQL texts
                // below, in dictionary order.
                symbolMap.Add("{MAIN_TABLE}", tableInfo.MainTable);
                symbolMap.Add("{ENTRY_TABLE}", tableInfo.EntryTable);
                symbolMap.Add("{FID}", pKFieldName);
                symbolMap.Add("{FMASTERID}", masterPKFieldName);
                symbolMap.Add("{FUSEORGID}", userOrgFieldName);
                symbolMap.Add("{TM_BAS_BISCHANGE}", tm_BAS_BISChange);
                symbolMap.Add("{BD_TABLE}", mainTableName);

                // Versioned path: header rows sourced from a work row's FOID take the key and use
                // organization of the record with the same master id under FORG.
                string sql = @"
UPDATE {MAIN_TABLE}
 SET (FSOURCEID,FCREATEORGID) =
 ( 
    SELECT T.{FID},T.{FUSEORGID}
    FROM {TM_BAS_BISCHANGE}  CG
    INNER JOIN {BD_TABLE} T ON T.{FMASTERID} = CG.FMID AND T.{FUSEORGID} = CG.FORG
    WHERE {MAIN_TABLE}.FSOURCEID = CG.FOID
 )";
                string mainTableSql = sql;
                foreach (KeyValuePair<string, string> keyValuePair in symbolMap)
                {
                    mainTableSql = mainTableSql.Replace(keyValuePair.Key, keyValuePair.Value);
                }

                sqls.Add(mainTableSql);
                // Entry rows whose destination is the target-organization record get the key and
                // use organization of the record whose key equals FOID.
                sql = @" 
UPDATE {ENTRY_TABLE}
SET (FDESTID,FUSEORGID) = 
( 
    SELECT TM.{FID},TM.{FUSEORGID}
    FROM {TM_BAS_BISCHANGE}  CG
    INNER JOIN {BD_TABLE} TM ON TM.{FID} = CG.FOID
    INNER JOIN {BD_TABLE} T ON T.{FMASTERID} = CG.FMID AND T.{FUSEORGID} = CG.FORG
    WHERE {ENTRY_TABLE}.FDESTID = T.{FID}
)";
                string entryTableSql = sql;
                foreach (KeyValuePair<string, string> keyValuePair in symbolMap)
                {
                    entryTableSql = entryTableSql.Replace(keyValuePair.Key, keyValuePair.Value);
                }
                sqls.Add(entryTableSql);
            }
            // Selects rows whose key is the FOID of a non-deleted work row, meaning records now
            // under the target organization; entry tables are filtered through it.
            string fIdDesitinationSqlFilter = string.Format(" {1} in (SELECT FOID FROM {0} WHERE FISDEL = '0')", tm_BAS_BISChange, pKFieldName);
            foreach (Entity entity in businessInfo.Entrys)
            {
                // Only top-level entries start here; sub-entries are reached by the recursion in
                // GetEntrySQLs.
                if (entity is EntryEntity && !(entity is SubEntryEntity))
                {
                    sqls.AddRange(GetEntrySQLs(entity as EntryEntity, masterPKFieldName, fIdDesitinationSqlFilter, businessInfo));
                }
            }

            // Everything queued above runs as one batch in list order, which the steps depend on:
            // failure marking, then the create organization, images, FOID repointing, allocation
            // rows and finally entry tables.
            dbService.ExecuteBatch(this.Context, sqls);
            // FISDEL '0' means the entry succeeded and '1' means it failed; the rows feed both
            // SaveCheckResult and the final operation results.
            DynamicObjectCollection dynObjs = dbService.ExecuteDynamicObject(this.Context, string.Format("select FEntryId,FOID,FNUMBER, FNAME, FORGNAME, FISDEL from {0}", tm_BAS_BISChange));
            foreach (DynamicObject item in dynObjs)
            {
                changeInfoList.Add(item);
            }
        }

        /// <summary>
        /// Returns update statements for an entry table and, recursively, for its sub-entry tables.
        /// It queues nothing for tables that are unnamed, missing, or views.
        /// </summary>
        private List<string> GetEntrySQLs(EntryEntity entity, string masterFN, string parentSQL, BusinessInfo businessInfo, int deep = 1)
        {
            List<string> res = new List<string>();
            if (string.IsNullOrWhiteSpace(entity.TableName))
            {
                return res;
            }
            if (!DBUtils.IsExistTable(this.Context, entity.TableName) || DBUtils.IsExistView(this.Context, entity.TableName))
            {
                return res;
            }

            // Runs immediately rather than in the batch, so the master id column exists before the
            // queued updates reference it.
            RepairEntry(entity, businessInfo);
            string existSql = string.Format("select {2}, {3} from {0} where {1}", entity.TableName, parentSQL, entity.EntryPkFieldName, masterFN);
            string existSql1 = string.Format("select {2} from {0} where {1}", entity.TableName, parentSQL, entity.EntryPkFieldName);
            string existSql2 = string.Format("select {2} from {0} where {1}", entity.TableName, parentSQL, entity.EntryPkFieldName);
            // Each child is filtered to rows whose parent entry key lies in the parent rows chosen
            // by parentSQL; deep is passed by ref to RecursionLimitUtils.Run together with the
            // configured RecursionLevelLimit.
            foreach (SubEntryEntity subEntity in entity.ChildEntitys)
            {
                RecursionLimitUtils.Run(ref deep, KDConfiguration.Current.RecursionLevelLimit, "GetEntrySQLs");
                res.AddRange(GetEntrySQLs(subEntity, masterFN, string.Format(" {0} in ({1}) ", entity.EntryPkFieldName, existSql1), businessInfo, deep));
            }

            // The three statements act on the master id column of the rows chosen by parentSQL,
            // and the last one sets it to '0'; the child statements come earlier in the list than
            // these.
            res.Add(string.Format("UPDATE {0} SET ({1}) = (select {3} from ({2}) T0 where T0.{1} = {0}.{3})", entity.TableName, masterFN, existSql, entity.EntryPkFieldName));
            res.Add(string.Format("UPDATE {0} SET ({1}) = (select {3} from ({2}) T0 where T0.{1} = {0}.{1})", entity.TableName, masterFN, existSql, entity.EntryPkFieldName));
            res.Add(string.Format("UPDATE {0} SET {1} = '0' where {3} in ({2})", entity.TableName, masterFN, existSql2, entity.EntryPkFieldName));

            return res;
        }

        /// <summary>
        /// Adds the master id column to an entry table when KSQL_USERCOLUMNS does not list it. The
        /// column is varchar(36) for a String key type and int for any other type.
        /// </summary>
        private void RepairEntry(EntryEntity entity, BusinessInfo businessInfo)
        {
            EnumPkFieldType pkFieldType = businessInfo.GetForm().PkFieldType;
            string masterFieldName = businessInfo.GetForm().MasterPKFieldName;
            string fieldType = "";
            if (pkFieldType == EnumPkFieldType.String)
            {
                fieldType = " varchar(36) DEFAULT(' ') NOT NULL ";
            }
            else
            {
                fieldType = " int DEFAULT(0) NOT NULL ";
            }
            string sql = $@"
                IF NOT EXISTS (SELECT 1 FROM KSQL_USERCOLUMNS WHERE KSQL_COL_TABNAME = '{entity.TableName}' AND KSQL_COL_NAME = '{masterFieldName}') 
                        ALTER TABLE {entity.TableName} ADD ({masterFieldName} {fieldType});";
            DBUtils.Execute(this.Context, sql);
        }


        /// <summary>
        /// For each work row whose FEntryId matches a registered entry, sets ExcuteStaus to "1" on
        /// success (FISDEL "0") and "0" otherwise, and stores the message.
        /// </summary>
        private void SaveCheckResult()
        {
            foreach (DynamicObject item in changeInfoList)
            {
                DynamicObject changeEntry;
                if (changeInfoDic.TryGetValue(item["FEntryId"].ToString(), out changeEntry))
                {
                    changeEntry["ExcuteStaus"] = item["FISDEL"].ToString() == "0" ? "1" : "0";
                    string info = GetShowInfo(item);
                    // ExcuteInfo is capped at 255 characters, so a 300-character message keeps its
                    // first 255.
                    changeEntry["ExcuteInfo"] = info.Length > 255 ? info.Substring(0, 255) : info;
                }

            }
        }

        private string GetShowInfo(DynamicObject changeInfo)
        {
            // A success message names the record and its new organization; otherwise the message
            // says the organization has no matching or approved record. A null FNAME is shown as
            // empty.
            return changeInfo["FISDEL"].ToString() == "0" ? string.Format(ResManager.LoadKDString("[{0}]已经成功变更到组织[{1}]下。", "002006030023015", SubSystemType.BASE), changeInfo["FNAME"] == null ? "" : changeInfo["FNAME"].ToString(), changeInfo["FORGNAME"].ToString()) : string.Format(ResManager.LoadKDString("[{0}]在组织[{1}]下没有对应的基础资料或对应的基础资料未审核，请处理。", "002006030023014", SubSystemType.BASE), changeInfo["FNAME"] == null ? "" : changeInfo["FNAME"].ToString(), changeInfo["FORGNAME"].ToString());
        }

        /// <summary>
        /// Replaces any earlier operation results with one result per work row: success for FISDEL
        /// "0", a warning otherwise, keyed by FOID and named by FNUMBER.
        /// </summary>
        public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
            this.OperationResult.OperateResult.Clear();
            foreach (DynamicObject item in changeInfoList)
            {
                string showInfo = GetShowInfo(item);
                this.OperationResult.OperateResult.Add(new OperateResult
                {
                    SuccessStatus = item["FISDEL"].ToString() == "0",
                    MessageType = item["FISDEL"].ToString() == "0" ? MessageType.Normal : MessageType.Warning,
                    PKValue = item["FOID"],
                    Name = item["FNUMBER"].ToString(),
                    Message = showInfo
                });
            }
            base.AfterExecuteOperationTransaction(e);
        }

        /// <summary>
        /// Moves each record to the target organization by overwriting both its create-organization
        /// and use-organization columns, then records the outcome in the work table.
        /// </summary>
        private void ChangeShareBD(DynamicObject curBDOrgObj, BusinessInfo businessInfo)
        {
            string createOrgFieldKey = businessInfo.GetForm().CreateOrgFieldKey;
            string mainTableName = businessInfo.RootTable.Entity.TableName;
            // In this branch, the record is matched on the form's primary key column.
            string masterPKFieldName = businessInfo.GetForm().PkFieldName;
            string useOrgFieldKey = businessInfo.GetForm().UseOrgFieldKey;
            string numFieldName = businessInfo.GetForm().NumberFieldKey;
            string nameFieldName = businessInfo.GetForm().NameFieldKey;
            string tm_BAS_BISChange = DBUtils.CreateSessionTemplateTable(this.Context, TM_BAS_BISCHANGE, "(FEntryId VARCHAR(36) NOT NULL, FOID VARCHAR(36) NOT NULL, FMID VARCHAR(36) NOT NULL DEFAULT ' ', FORG INT NOT NULL DEFAULT 0, FISDEL CHAR(1) DEFAULT '0', FNUMBER NVARCHAR(255) NOT NULL DEFAULT ' ', FNAME NVARCHAR(255) NOT NULL DEFAULT ' ', FORGNAME NVARCHAR(80) NOT NULL DEFAULT ' ')");

            List<string> sqls = new List<string>();
            IDBService service = ServiceHelper.GetService<IDBService>();
            foreach (DynamicObject item in (DynamicObjectCollection)curBDOrgObj["ChangeBDEntity"])
            {
                // Entries lacking an Id or a BaseId are skipped and get no outcome.
                if (item["Id"] != null && item["BaseId"] != null)
                {
                    changeInfoDic.Add(item["Id"].ToString(), item);
                    string fId = Convert.ToString(item["BaseId"]);
                    long fAfterChangeId = Convert.ToInt32(((DynamicObject)item["AfterChangeOrgId"])["Id"]);
                    // Both organization columns take the target organization id, and the row is
                    // matched by the quoted BaseId.
                    sqls.Add(string.Format("UPDATE {0} SET {1} = {3} , {2} = {3} WHERE {4} = '{5}' ", mainTableName, createOrgFieldKey, useOrgFieldKey, fAfterChangeId, masterPKFieldName, fId.Replace("'", "''")));
                    // Queued after the update, so the join on the use organization finds the new
                    // organization's name. A row is inserted only if language rows exist for both
                    // the record and the organization; FISDEL keeps its default '0', so every
                    // inserted row counts as success.
                    sqls.Add(string.Format("INSERT {0} (FEntryId, FOID, FNUMBER, FNAME, FORGNAME) SELECT {1}, T1.{2},T1.{3},T3.{4},T2.FNAME FROM {5} T1,{6} T2, {5}_L T3 WHERE T1.{2} = '{7}' AND T2.FLOCALEID = {9} and T1.{8} = T2.FORGID and T3.FLOCALEID = {9} and T3.{2} = T1.{2} ", tm_BAS_BISChange, item["Id"], masterPKFieldName, numFieldName, nameFieldName, mainTableName, "T_ORG_ORGANIZATIONS_L", fId.Replace("'", "''"), useOrgFieldKey, Context.UserLocale.LCID));
                }
            }

            service.ExecuteBatch(this.Context, sqls);
            DynamicObjectCollection dynObjs = service.ExecuteDynamicObject(this.Context, string.Format("select FEntryId,FOID,FNUMBER, FNAME, FORGNAME, FISDEL from {0}", tm_BAS_BISChange));
            foreach (DynamicObject item in dynObjs)
            {
                changeInfoList.Add(item);
            }
        }
    }
}
