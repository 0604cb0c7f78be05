// Stand-in for the Kingdee BOS platform: the time service and the data center service contracts.
using System;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Contracts
{
    public interface ITimeService
    {
        /// <summary>the time of the database server</summary>
        DateTime GetSystemDateTime(Context ctx);
    }

    public interface IDCNewService
    {
        /// <summary>the developer that the data center works as</summary>
        ISV GetCurrentISV();
    }
}
