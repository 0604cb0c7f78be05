// Stand-in for the Kingdee BOS platform: system parameters (T_BAS_SYSPARAMETER, values as JSON in FPARAMETERS), the
// password policy's default, the time, the log and the user parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.UserManager;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Contracts
{
    public interface ISystemParameterService
    {
        EnterpriseMB GetEnterpriseMBPara(Context ctx);
    }

    public interface IPasswordPolicyService
    {
        string GetPolicyDefaultPwd(Context ctx);
    }

    public interface ITimeService
    {
        DateTime GetSystemDateTime(Context ctx);
    }

    public interface ILogService
    {
        void WriteLog(Context ctx, LogObject log);
    }

    public interface IUserParameterService
    {
        void Save(Context ctx, string key, long userId, string value, string description, bool isGlobal);
    }
}

namespace Kingdee.BOS.App.Core
{
    public class SystemParameterService : ISystemParameterService
    {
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

    public class DBService
    {
        public int Execute(Context ctx, string strSQL)
        {
            return DBUtils.Execute(ctx, strSQL);
        }

        public int Execute(Context ctx, string strSQL, List<SqlParam> paramList)
        {
            return DBUtils.Execute(ctx, strSQL, paramList);
        }
    }

    public class TimeService : ITimeService
    {
        public DateTime GetSystemDateTime(Context ctx)
        {
            return DateTime.Now;
        }
    }

    public class LogService : ILogService
    {
        /// <summary>the operation log is written to standard error</summary>
        public void WriteLog(Context ctx, LogObject log)
        {
            Console.Error.WriteLine("LogService.WriteLog object={0} operation={1} description={2}", log.ObjectTypeId, log.OperateName, log.Description);
        }
    }

    public class UserParameterService : IUserParameterService
    {
        public void Save(Context ctx, string key, long userId, string value, string description, bool isGlobal)
        {
            Console.Error.WriteLine("UserParameterService.Save key={0} userId={1} value={2}", key, userId, value);
        }
    }
}
