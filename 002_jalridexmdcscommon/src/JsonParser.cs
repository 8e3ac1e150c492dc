/*
 * Converts T to and from JSON with two libraries: Newtonsoft.Json for the string overloads, and
 * System.Text.Json for elements, documents and collections. The Newtonsoft methods catch
 * SerializationException, log it through ServiceLogger under CommonLibrary, and return default or
 * null instead of throwing. FindToken parses the text into a node tree and passes it to Find,
 * which searches it depth-first.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace jalridex.mdcs.common
{
    public static class JsonParser<T>
    {
        public static T Deserialize(string data, JsonSerializerSettings? options = null)
        {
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

        /// <summary>
        /// Unlike the string overload, this overload catches nothing, so deserialization failures
        /// reach the caller.
        /// </summary>
        public static T? Deserialize(System.Text.Json.JsonElement data, System.Text.Json.JsonSerializerOptions? options = null) =>
            System.Text.Json.JsonSerializer.Deserialize<T>(data, options);

        public static System.Text.Json.JsonElement SerializeToElement(T data, System.Text.Json.JsonSerializerOptions? options = null) =>
            System.Text.Json.JsonSerializer.SerializeToElement(data, options);

        public static System.Text.Json.JsonDocument SerializeToDocument(T data, System.Text.Json.JsonSerializerOptions? options = null) =>
            System.Text.Json.JsonSerializer.SerializeToDocument(data, options);

        /// <summary>
        /// Fresh options are built on each call and hold only this converter, so every other
        /// setting stays at its default.
        /// </summary>
        public static T? Deserialize(System.Text.Json.JsonDocument data, System.Text.Json.Serialization.JsonConverter converter) =>
            System.Text.Json.JsonSerializer.Deserialize<T>(data, new System.Text.Json.JsonSerializerOptions { Converters = { converter } });

        /// <summary>
        /// ToList serializes every item once, at call time, rather than again on each enumeration.
        /// </summary>
        public static IEnumerable<System.Text.Json.JsonElement> SerializeCollection(IEnumerable<T> data, System.Text.Json.JsonSerializerOptions? options = null) =>
            data.Select(item => SerializeToElement(item, options)).ToList();

        /// <summary>
        /// The counterpart of SerializeCollection; null when there is no collection.
        /// </summary>
        public static List<T?>? DeserializeCollection(IEnumerable<System.Text.Json.JsonElement>? data, System.Text.Json.JsonSerializerOptions? options = null) =>
            data?.Select(item => Deserialize(item, options)).ToList();

        /// <summary>
        /// The value of the property with this exact name: an object's own property comes before
        /// those nested in it. Null when there is none or the text is not JSON.
        /// </summary>
        public static System.Text.Json.Nodes.JsonNode? FindToken(string propertyName, string json)
        {
            try
            {
                // Text such as "null" parses to a null node, which Find turns into a null result.
                return Find(System.Text.Json.Nodes.JsonNode.Parse(json), propertyName);
            }
            catch (System.Text.Json.JsonException)
            {
                return null;
            }
        }

        private static System.Text.Json.Nodes.JsonNode? Find(System.Text.Json.Nodes.JsonNode? node, string propertyName)
        {
            switch (node)
            {
                case System.Text.Json.Nodes.JsonObject jsonObject:
                    // An own property wins before any recursion: for {"a":{"id":1},"id":2} and
                    // "id", this returns 2. A property whose value is JSON null yields null here
                    // and ends the search.
                    if (jsonObject.TryGetPropertyValue(propertyName, out var own))
                        return own;
                    // Children are visited in document order, and a null result means no match, so
                    // the search moves on: for {"a":{"x":0},"b":{"id":3}}, "id" returns 3 from b.
                    foreach (var (_, value) in jsonObject)
                        if (Find(value, propertyName) is { } found)
                            return found;
                    break;
                case System.Text.Json.Nodes.JsonArray jsonArray:
                    foreach (var item in jsonArray)
                        if (Find(item, propertyName) is { } found)
                            return found;
                    break;
            }

            return null;
        }

        public static string? Serialize(T data, JsonSerializerSettings? options = null)
        {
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
