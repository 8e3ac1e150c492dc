/*
 * Reads the object key from an event's JSON at the nested path s3.object.key, and yields null when
 * the key is absent or the JSON is invalid.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal sealed class
    ObjectEventMetadataConverter : JsonConverter<ObjectEventMetadata>
{
    public override void WriteJson(JsonWriter writer, ObjectEventMetadata? value, JsonSerializer serializer)
    {
        // A new default serializer is used, so the settings and converters of the passed
        // serializer do not apply when writing.
        new JsonSerializer().Serialize(writer, value);
    }

    public override ObjectEventMetadata? ReadJson(JsonReader reader, Type objectType, ObjectEventMetadata? existingValue,
        bool hasExistingValue, JsonSerializer serializer)
    {
        const string location = "s3.object.key";
        try
        {
            // The whole JSON object is loaded first. If the reader is not positioned at an object,
            // JObject.Load throws JsonReaderException, which the catch below handles.
            var jClassLocation = JObject.Load(reader).SelectToken(location);

            if (jClassLocation == null)
            {
                // A missing token is only logged as a warning; the method goes on and returns
                // null.
                Serilog.Log.Warning($"An error has occurred during deserialization of {nameof(ObjectEventMetadata)}. Token {location} not found");
            }

            var objectPath = jClassLocation?.Value<string>();
            // A key that is present but holds JSON null also gives a null result, without any
            // warning.
            return objectPath != null ? new ObjectEventMetadata(objectPath) : null;
        }
        catch (JsonReaderException jsonReaderException)
        {
            Serilog.Log.Error(jsonReaderException, $"Event based Real-time object metadata is not a valid Json");
            return null;
        }
    }
}
