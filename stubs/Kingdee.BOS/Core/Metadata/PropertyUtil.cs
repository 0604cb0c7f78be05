// Stand-in for the Kingdee BOS platform: reads a property of a metadata element by name.
namespace Kingdee.BOS.Core.Metadata.Util
{
    public static class PropertyUtil
    {
        /// <summary>the value of the object's public property of this name; null where it has none</summary>
        public static object GetPropertyValue(object obj, string propertyName)
        {
            System.Reflection.PropertyInfo property = obj.GetType().GetProperty(propertyName);
            return property == null ? null : property.GetValue(obj);
        }
    }
}
