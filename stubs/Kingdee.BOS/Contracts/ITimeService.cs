// Stand-in for the Kingdee BOS platform: the time zone and user parameter service contracts.
using System.Collections.Generic;

namespace Kingdee.BOS.Contracts
{
    public interface ITimeService
    {
        List<KDTimeZone> GetTimeZones(Context ctx);
    }

    public interface IUserParameterService
    {
        /// <summary>the value of one parameter of a user's parameter form, null where it is not set</summary>
        object GetParamter(Context ctx, long userId, string formId, string key);
    }
}
