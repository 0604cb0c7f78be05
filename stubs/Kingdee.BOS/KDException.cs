// Stand-in for the Kingdee BOS platform: the platform's exception with a code.
using System;

namespace Kingdee.BOS
{
    public class KDException : Exception
    {
        public KDException(string code, string message) : base(message)
        {
        }
    }
}
