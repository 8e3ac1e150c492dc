using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace jalridex.mdcs.common
{
    public static class JsonParser<T>
    {
        public static T Deserialize(string data, JsonSerializerSettings? options = null)
        {
            // Only SerializationException is caught and gives default; errors that Newtonsoft
            // raises as JsonException still reach the caller.
            try
            {
                return JsonConvert.DeserializeObject<T>(data, options);
            }
            catch (SerializationException e)
            {
                ServiceLogger.LogException(LoggerName.CommonLibrary, e);
                return default;
            }
        }

        public static string? Serialize(T data, JsonSerializerSettings? options = null)
        {
            // A caught SerializationException is logged and turns into null, so callers must be
            // ready for a null string.
            try
            {
                return JsonConvert.SerializeObject(data, options);
            }
            catch (SerializationException e)
            {
                ServiceLogger.LogException(LoggerName.CommonLibrary, e);
                return null;
            }
        }
    }
}
