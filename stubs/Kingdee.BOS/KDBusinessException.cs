// Stand-in for the Kingdee BOS platform: a business error with its code, shown to the user.
using System;

namespace Kingdee.BOS
{
    public class KDBusinessException : Exception
    {
        public KDBusinessException(string code, string message) : base(message)
        {
            Code = code;
        }

        public string Code { get; }
    }
}
