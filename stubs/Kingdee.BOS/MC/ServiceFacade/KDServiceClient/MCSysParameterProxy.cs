// Stand-in for the Kingdee BOS platform: the management center's parameters, outside; the stand-in reports the call.
using System;

namespace Kingdee.BOS.MC.ServiceFacade.KDServiceClient
{
    public class MCSysParameterProxy
    {
        public string HostURL { get; set; }

        public void SetParamter(string key, string value, string description)
        {
            Console.Error.WriteLine("MCSysParameterProxy.SetParamter host={0} key={1} value={2}", HostURL, key, value);
        }
    }
}
