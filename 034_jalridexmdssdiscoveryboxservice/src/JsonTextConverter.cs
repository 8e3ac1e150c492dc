using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalridex.mdss.discovery.box.service;

/// <summary>
/// Reads a value written either as a JSON object or as a string holding one (the storages
/// service keeps a storage's source as JSON text).
/// </summary>
internal sealed class JsonTextConverter<T> : JsonConverter<T>
{
    public override T? ReadJson(JsonReader reader, Type objectType, T? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        var token = JToken.Load(reader);
        return token.Type == JTokenType.String
            ? JsonConvert.DeserializeObject<T>(token.Value<string>()!)
            : token.ToObject<T>(serializer);
    }

    public override void WriteJson(JsonWriter writer, T? value, JsonSerializer serializer) =>
        serializer.Serialize(writer, value);
}
