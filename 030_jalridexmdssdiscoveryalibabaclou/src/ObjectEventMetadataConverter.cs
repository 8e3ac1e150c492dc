/*
 * Turns an object storage event notification into ObjectEventMetadata by reading only the
 * oss.object.key value. It writes ObjectEventMetadata with a fresh default serializer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;

namespace jalridex.mdss.discovery.alibabacloud.service;

internal sealed class ObjectEventMetadataConverter : JsonConverter<ObjectEventMetadata>
{
    public override void WriteJson(JsonWriter writer, ObjectEventMetadata? value, JsonSerializer serializer)
    {
        new JsonSerializer().Serialize(writer, value);
    }

    public override ObjectEventMetadata? ReadJson(JsonReader reader, Type objectType, ObjectEventMetadata? existingValue, bool hasExistingValue,
        JsonSerializer serializer)
    {
        try
        {
            // For {"oss":{"object":{"key":"a/b.txt"}}} the token found is "a/b.txt", which becomes
            // ObjectPath.
            var objectKeyToken = JObject.Load(reader)
                .SelectToken("oss.object.key");

            // A missing key is only logged; the method then returns null instead of throwing.
            if (objectKeyToken == null)
            {
                Log.Warning($"An error has occurred during deserialization of {nameof(ObjectEventMetadata)}. Token oss.object.key not found");
            }

            var objectPath = objectKeyToken?.Value<string>();
            return objectPath == null ? null : new ObjectEventMetadata(objectPath);
        }
        catch (JsonReaderException e)
        {
            // Malformed JSON is logged and yields null, while any other exception type propagates
            // to the caller.
            Log.Error(e, "Event based Real-time object metadata is not a valid Json");
            return null;
        }
    }
}
