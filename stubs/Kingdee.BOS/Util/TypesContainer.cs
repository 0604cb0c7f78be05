// Stand-in for the Kingdee BOS platform: types by their names.
using System;
using System.Linq;

namespace Kingdee.BOS.Util
{
    public static class TypesContainer
    {
        /// <summary>the type of this full name in the loaded assemblies, null where the name is empty or unknown</summary>
        public static Type GetOrRegister(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName))
            {
                return null;
            }
            return Type.GetType(typeName) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
        }
    }
}
