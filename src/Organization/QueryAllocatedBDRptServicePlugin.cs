/*
 * Builds the data for a report listing records of a chosen base-data form that sit in an
 * organization other than the one that created them. BuilderReportSqlAndTempTable has
 * GenAllocatedDatas create a view under the report's table name, then hands over to the base
 * class. GenAllocatedDatas reads the form id from the open parameters, assembles the SQL from the
 * form's metadata and the filter string, and executes it.
 */
namespace Kingdee.BOS.App.ServicePlugIn.Organization
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Text;

    /// <summary>
    /// 分配查询服务端插件
    /// </summary>
    [Description("分配查询服务端插件")]
    public class QueryAllocatedBDRptServicePlugin : Kingdee.BOS.Contracts.Report.SysReportBaseService
    {
        /// <summary>
        /// 构建报表SQL语句和临时表相关数据
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="tableName"></param>
        public override void BuilderReportSqlAndTempTable(Kingdee.BOS.Core.Report.IRptParams filter, string tableName)
        {
            base.ReportProperty.TempTableType = Kingdee.BOS.Core.Enums.BOSEnums.Enu_TempTableType.Count;

            this.GenAllocatedDatas(filter, tableName);

            base.BuilderReportSqlAndTempTable(filter, tableName);
        }

        /// <summary>
        /// 不生成排序号(FIDENTITYID)索引语句
        /// </summary>
        /// <param name="tableName">临时表名称</param>
        /// <returns>空字符串</returns>
        protected override string GetIdentityFieldIndexSQL(string tableName)
        {
            // The name given here is the view created by GenAllocatedDatas; this override returns
            // no SQL for an identity index on it.
            return string.Empty;
        }

        /// <summary>
        ///  取数生成临时表
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="tableName"></param>
        private void GenAllocatedDatas(Kingdee.BOS.Core.Report.IRptParams filter, string tableName)
        {
            // The form id comes from CustomParams["OpenParameter"]["formId"]; a missing key in
            // that dictionary throws before any SQL is built.
            string formId = ((filter.CustomParams["OpenParameter"] as Dictionary<string, object>)["formId"]) as string;
            Kingdee.BOS.Contracts.IMetaDataService metaDataService = ServiceHelper.GetService<Kingdee.BOS.Contracts.IMetaDataService>();
            Kingdee.BOS.Core.Metadata.FormMetadata form = metaDataService.Load(this.Context, formId) as Kingdee.BOS.Core.Metadata.FormMetadata;
            Kingdee.BOS.Core.Metadata.BusinessInfo info = form.BusinessInfo;

            Kingdee.BOS.Core.Metadata.FormElement.Form frm = form.BusinessInfo.GetForm();
            Kingdee.BOS.Core.Metadata.FieldElement.BillStatusField state = info.GetBillStatusField();             
            StringBuilder statusCaseWhen = new StringBuilder(string.Empty);
            Kingdee.BOS.Core.Metadata.FieldElement.Field createOrgField = info.GetField(frm.CreateOrgFieldKey);
            Kingdee.BOS.Core.Metadata.FieldElement.Field useOrgField = info.GetField(frm.UseOrgFieldKey);
            Kingdee.BOS.Core.Metadata.FieldElement.Field nameField = info.GetField(frm.NameFieldKey);
            Kingdee.BOS.Core.Metadata.FieldElement.Field normField = info.GetField(frm.NumberFieldKey);
            // The filter string must hold at least two parts separated by '&'. The first is
            // appended to the WHERE of the owner-row subquery and the second after the last join;
            // fewer parts throw an IndexOutOfRangeException.
            string[] Params = filter.FilterParameter.FilterString.Split('&');
            string status = string.Empty;
            if (state != null)
            {
               
                // When the form has a bill status field, a CASE maps each status value to its
                // display name, and any other value to ' ', as FDOCUMENTSTATUS; the status column
                // is also selected in the inner subquery. Without a status field, both parts stay
                // empty.
                statusCaseWhen.AppendLine(string.Format("CASE T0.{0} ", state.FieldName));
                foreach (Kingdee.BOS.Core.Metadata.StatusElement.StatusItem item in state.StatusItems)
                {
                    statusCaseWhen.AppendLine(string.Format("WHEN '{0}' THEN '{1}'",item.StatusValue, item.StatusName));
                }
                statusCaseWhen.AppendLine(string.Format(" ELSE ' ' END as FDOCUMENTSTATUS, "));

                status = string.Format(" {0}.{1}, ", info.RootTable.Entity.TableName, state.FieldName);
            }

          
            // The inner query joins each row whose create and use organizations differ to the row
            // with the same master key whose create and use organizations are equal, and takes
            // FPkId and the localized name from that owner row. Example: rows (pk 10, create 1,
            // use 1) and (pk 11, create 1, use 2) sharing a master key give one line with
            // FCreateOrg 1, FUseOrg 2 and FPkId 10; names use the user's locale.
            string sql = string.Format(@" Create View {0} as select T2_L.FName as FUseOrgId, T0.{5} as FNumber, T0_L.{6} as FName, T1_L.FName as FCreateOrgId,T0.{7} as FCreateOrg,T0.{8} as FUseOrg,T0.{3} as FPkId, {9} from 
                                                (select {1}.{5}, {1}.{7}, {1}.{8}, {12} T0.{3} from {1} inner join (select * from {1} where {7} = {8} {4}) T0 on T0.{2} = {1}.{2}  where {1}.{7} <> {1}.{8}) T0
                                                left join {1}_L T0_L on T0_L.{3} = T0.{3} AND T0_L.FLOCALEID = {10}
                                                left join T_ORG_ORGANIZATIONS_L T1_L on T1_L.FORGID = T0.{7} AND T1_L.FLOCALEID = {10}
                                                left join T_ORG_ORGANIZATIONS_L T2_L on T2_L.FORGID = T0.{8} AND T2_L.FLOCALEID = {10} {11}",
                        tableName,
                        info.RootTable.Entity.TableName,
                        frm.MasterPKFieldName,
                        frm.PkFieldName,
                        Params[0],
                        normField.FieldName,
                        nameField.FieldName, createOrgField.FieldName,
                        useOrgField.FieldName,
                        statusCaseWhen.ToString()+string.Format(KSQL_SEQ, " T0." + normField.FieldName + ",T2_L.FName"),
                        this.Context.UserLocale.LCID,
                        Params[1],
                        status);
            Kingdee.BOS.App.Data.DBUtils.Execute(this.Context, sql);
            

            base.ReportProperty.SimpleAllCols = false;
        }


    }


}
