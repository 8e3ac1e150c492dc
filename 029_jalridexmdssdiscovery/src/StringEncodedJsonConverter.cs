using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalridex.mdss.discovery;

/// <summary>
/// Reads a property that the sender wrote either as an object or as JSON text inside a string, as 037 forwards
/// 027's NewStorage.Source and AccountDto.Credentials to the discovery workers.
/// </summary>
public sealed class StringEncodedJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) => true;

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        var token = JToken.Load(reader);
        if (token.Type == JTokenType.String)
        {
            var text = token.Value<string>();
            token = string.IsNullOrWhiteSpace(text) ? JValue.CreateNull() : JToken.Parse(text);
        }

        return token.Type == JTokenType.Null ? null : token.ToObject(objectType, serializer);
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) =>
        serializer.Serialize(writer, value);
}
