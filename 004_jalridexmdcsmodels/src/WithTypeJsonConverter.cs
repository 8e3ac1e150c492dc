/*
 * Write-only Newtonsoft.Json converter for T and any type assignable to it. It turns the value
 * into a JObject through JObjectParser.ApplyTypeToJObject, using the current serializer, then
 * writes that object out.
 */
using Newtonsoft.Json;
using jalridex.mdcs.common;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;

namespace jalridex.mdcs.models;

public sealed class WithTypeJsonConverter<T> : JsonConverter
{
    /// <summary>
    /// Newtonsoft.Json checks CanRead before calling ReadJson, so reading always falls back to
    /// default deserialization.
    /// </summary>
    public override bool CanRead => false;

    public override object ReadJson(
        JsonReader reader,
        Type objectType,
        object existingValue,
        JsonSerializer serializer)
        => throw new Exception("This will never happen because CanRead is always false");

    public override bool CanConvert(Type objectType) => typeof(T).IsAssignableFrom(objectType);

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
        JObjectParser.ApplyTypeToJObject(value, serializer).WriteTo(writer);
}
