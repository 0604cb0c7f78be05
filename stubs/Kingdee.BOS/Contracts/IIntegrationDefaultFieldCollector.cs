// Stand-in for the Kingdee BOS platform: the contract of a collector of the default fields of an integrated bill.
using System.Collections.Generic;

namespace Kingdee.BOS.Contracts
{
    public interface IIntegrationDefaultFieldCollector
    {
        List<string> GetFieldListByFormID(Context ctx, string formId);
    }
}
