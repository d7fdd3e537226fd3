/*
 * Wraps System.Text.Json with one shared option set that matches property names case-insensitively
 * and includes public fields.
 */
using System.Text.Json;

namespace WELTEVIAGlobalObject
{
    public static class JsonClone
    {
        static readonly JsonSerializerOptions objOptions = new JsonSerializerOptions() { PropertyNameCaseInsensitive = true, IncludeFields = true };

        public static T Deserialize<T>(byte[] utf8Json)
        {
            return JsonSerializer.Deserialize<T>(utf8Json, objOptions);
        }

        public static byte[] Serialize<T>(T obj)
        {
            return JsonSerializer.SerializeToUtf8Bytes(obj, objOptions);
        }

        /// <summary>
        /// Deep copy by serialising and reading back with the runtime type, so members of a derived
        /// type survive; GetType is called on obj, so it must not be null.
        /// </summary>
        public static object CloneObject(object obj)
        {
            return JsonSerializer.Deserialize(JsonSerializer.SerializeToUtf8Bytes(obj, obj.GetType(), objOptions), obj.GetType(), objOptions);
        }
    }
}
