// Stand-in for the Kingdee BOS platform: JSON objects and the converter to and from text.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Kingdee.BOS.JSON
{
    /// <summary>values by name: text, whole or decimal numbers, booleans, nested objects and lists; its text is its JSON</summary>
    public class JSONObject : Dictionary<string, object>
    {
        public override string ToString()
        {
            return KDObjectConverter.SerializeObject(this);
        }
    }

    public static class KDObjectConverter
    {
        public static string SerializeObject(object value)
        {
            return JsonSerializer.Serialize(value, value == null ? typeof(object) : value.GetType());
        }

        public static T DeserializeObject<T>(string json)
        {
            if (typeof(T) == typeof(JSONObject))
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    return (T)ToValue(document.RootElement);
                }
            }
            return JsonSerializer.Deserialize<T>(json);
        }

        /// <summary>a JSON value: whole numbers as long, objects as JSONObject, arrays as object[]</summary>
        internal static object ToValue(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONObject result = new JSONObject();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        result[property.Name] = ToValue(property.Value);
                    }
                    return result;
                case JsonValueKind.Array:
                    return element.EnumerateArray().Select(ToValue).ToArray();
                case JsonValueKind.Number:
                    return element.TryGetInt64(out long whole) ? (object)whole : element.GetDecimal();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return element.GetBoolean();
                default:
                    return null;
            }
        }
    }
}
