// Stand-in for the Kingdee BOS platform: the time zone and user parameter services.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.Json;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Core
{
    public class TimeService : ITimeService
    {
        public List<KDTimeZone> GetTimeZones(Context ctx)
        {
            List<KDTimeZone> zones = new List<KDTimeZone>();
            foreach (DataRow row in DBUtils.ExecuteDataSet(ctx, "SELECT FID, FNUMBER, FSTANDARDNAME FROM T_BAS_TIMEZONE ORDER BY FID").Tables[0].Rows)
            {
                zones.Add(new KDTimeZone { Id = Convert.ToInt64(row[0]), Number = Convert.ToString(row[1]), StandardName = Convert.ToString(row[2]) });
            }
            return zones;
        }
    }

    /// <summary>the user parameters: T_BAS_USERPARAMETER, a JSON object of the values of one parameter form for one user</summary>
    public class UserParameterService : IUserParameterService
    {
        public object GetParamter(Context ctx, long userId, string formId, string key)
        {
            string parameters = DBUtils.ExecuteScalar<string>(ctx, "SELECT FPARAMETERS FROM T_BAS_USERPARAMETER WHERE FUSERID = @user AND FPARAMETEROBJID = @form", null,
                new SqlParam("@user", DbType.Int64, userId), new SqlParam("@form", DbType.String, formId));
            if (parameters == null)
            {
                return null;
            }
            using (JsonDocument document = JsonDocument.Parse(parameters))
            {
                JsonElement value;
                return document.RootElement.TryGetProperty(key, out value) && value.ValueKind != JsonValueKind.Null ? value.ToString() : null;
            }
        }
    }
}
