// Stand-in for the Kingdee BOS platform: the time service (the database's time, the time zones) and the data center service contracts.
using System;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Contracts
{
    public interface ITimeService
    {
        /// <summary>the time of the database server</summary>
        DateTime GetSystemDateTime(Context ctx);

        System.Collections.Generic.List<KDTimeZone> GetTimeZones(Context ctx);
    }

    public interface IDCNewService
    {
        /// <summary>the developer that the data center works as</summary>
        ISV GetCurrentISV();
    }
}
