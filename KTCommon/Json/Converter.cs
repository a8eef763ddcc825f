/*
 * Serializes any object to JSON with Newtonsoft.Json, writing enums as names through one settings
 * object shared by every call.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace KTCommon.Json
{
    public static class Converter
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() }
        };

        /// <summary>
        /// The value as JSON, enums by name.
        /// </summary>
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, settings);
        }
    }
}
