// Stand-in for the Kingdee BOS platform: the system parameter service, reading the bill global parameters through
// the form description BOS_BillGlobalParam, deleting an organization's parameters, and the system parameters (T_BAS_SYSPARAMETER,
// values as JSON in FPARAMETERS).
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.UserManager;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core
{
    public class SystemParameterService : ISystemParameterService
    {
        /// <summary>the global parameters of these bill forms, a row a form that has them</summary>
        public DynamicObject[] LoadBillGlobalParameterWithCache(Context ctx, string[] formIds)
        {
            DynamicObjectType type = new MetaDataService().Load(ctx, "BOS_BillGlobalParam").BusinessInfo.GetDynamicObjectType();
            List<SqlParam> parameters = formIds.Select((id, i) => new SqlParam("@form" + i, DbType.String, id)).ToList();
            return FormTables.Read(ctx, type, "FBILLFORMID IN (" + string.Join(",", parameters.Select(p => p.Name)) + ")", parameters).ToArray();
        }

        /// <summary>deletes every parameter row of an organization (T_BAS_SYSPARAMETER)</summary>
        public void DeleteParametersByOrg(Context ctx, long orgId)
        {
            DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FORGID = @orgId", new List<SqlParam> { new SqlParam("@orgId", DbType.Int64, orgId) });
        }

        /// <summary>the parameter object of the organization (T_BAS_SYSPARAMETER), as a data entity of its form; null where none is saved</summary>
        public object GetParamter(Context ctx, long orgId, long acctBookId, string formId, string key, long userId)
        {
            string json = Text(ctx, orgId, formId);
            if (json == null)
            {
                return null;
            }
            DynamicObjectType type = new MetaDataService().Load(ctx, formId).BusinessInfo.GetDynamicObjectType();
            DynamicObject parameter = new DynamicObject(type);
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                foreach (JsonProperty property in document.RootElement.EnumerateObject())
                {
                    JsonElement value = property.Value;
                    parameter[property.Name] = value.ValueKind == JsonValueKind.String ? value.GetString()
                        : value.ValueKind == JsonValueKind.Number ? (object)value.GetDecimal()
                        : value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False ? (object)value.GetBoolean() : null;
                }
            }
            return parameter;
        }

        /// <summary>the enterprise mailbox (parameter object EnterpriseMB)</summary>
        public EnterpriseMB GetEnterpriseMBPara(Context ctx)
        {
            return Read<EnterpriseMB>(ctx, "EnterpriseMB");
        }

        /// <summary>a settings object saved as a system parameter of no organization; a new one where none is saved</summary>
        internal static T Read<T>(Context ctx, string parameterObjectId) where T : new()
        {
            string json = Text(ctx, 0, parameterObjectId);
            return json == null ? new T() : JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }

        private static string Text(Context ctx, long orgId, string parameterObjectId)
        {
            return DBUtils.ExecuteScalar(ctx, "SELECT FPARAMETERS FROM T_BAS_SYSPARAMETER WHERE FORGID = @org AND FPARAMETEROBJID = @obj",
                new List<SqlParam> { new SqlParam("@org", DbType.Int64, orgId), new SqlParam("@obj", DbType.String, parameterObjectId) }) as string;
        }
    }
}
