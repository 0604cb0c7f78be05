// Stand-in for the Kingdee BOS platform: loads an assembly by its path.
using System.IO;
using System.Reflection;

namespace Kingdee.BOS.Util
{
    public static class AssemblyUtils
    {
        /// <summary>the assembly at the path; null where there is none and throwOnError is false</summary>
        public static Assembly LoadAssembly(string path, bool throwOnError)
        {
            if (!File.Exists(path) && !throwOnError)
            {
                return null;
            }
            return Assembly.LoadFrom(path);
        }
    }
}
