// Stand-in for the Kingdee BOS platform: the user's parameters of a form.
using System;
using System.Data;
using System.Text.Json;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Core
{
    public class UserParameterService : IUserParameterService
    {
        /// <summary>the stand-in keeps no filter schemes of users: there is none to open with</summary>
        public string GetNextEntrySchemeId(Context ctx, string formId)
        {
            return null;
        }

        /// <summary>T_BAS_USERPARAMETER: a JSON object of the values of one parameter form for one user</summary>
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

        /// <summary>the user parameters live in the platform: the stand-in reports the call</summary>
        public void Save(Context ctx, string key, long userId, string value, string description, bool isGlobal)
        {
            Console.Error.WriteLine("UserParameterService.Save key={0} userId={1} value={2}", key, userId, value);
        }
    }
}
