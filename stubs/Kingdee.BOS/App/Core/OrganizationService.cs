// Stand-in for the Kingdee BOS platform: the organization service: base data control policies and allocation, on their tables.
using System;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Core
{
    public class OrganizationService : IOrganizationService
    {
        /// <summary>the cached control policies of a creating organization and base data type; the stand-in reports the call</summary>
        public void ClearBDControlPolicyCache(Context ctx, long createOrgId, string baseDataTypeId)
        {
            Console.Error.WriteLine("OrganizationService.ClearBDControlPolicyCache createOrgId={0} baseDataTypeId={1}", createOrgId, baseDataTypeId);
        }

        /// <summary>the cached organization filters; the stand-in reports the call</summary>
        public void ClearOrgFilterCache(Context ctx)
        {
            Console.Error.WriteLine("OrganizationService.ClearOrgFilterCache");
        }
    }
}
