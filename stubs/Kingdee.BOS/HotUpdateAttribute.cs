// Stand-in for the Kingdee BOS platform: the hot update mark, for the plug-ins that name it without importing Kingdee.BOS.Util.
using System;

namespace Kingdee.BOS
{
    /// <summary>marks a class that the platform may replace while running: no effect here</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HotUpdateAttribute : Attribute
    {
    }
}
