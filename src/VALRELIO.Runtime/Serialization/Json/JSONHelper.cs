using System.Text.Json;

namespace VALRELIO.Runtime.Serialization.Json
{
    public static class JSONHelper
    {
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// Public properties and fields of the runtime type, names as declared.
        /// </summary>
        public static string SerializeToJsonString(object obj)
        {
            return JsonSerializer.Serialize(obj, obj == null ? typeof(object) : obj.GetType(), _options);
        }
    }
}
