using System.Text.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// Lets Newtonsoft.Json, which the Redis cache serializes with, keep a JsonDocument as the JSON it
/// holds; on its own Newtonsoft cannot read a JsonDocument back.
/// </summary>
internal sealed class JsonDocumentJsonConverter : Newtonsoft.Json.JsonConverter<JsonDocument?>
{
    public override void WriteJson(JsonWriter writer, JsonDocument? value, Newtonsoft.Json.JsonSerializer serializer)
    {
        if (value is null)
            writer.WriteNull();
        else
            writer.WriteRawValue(value.RootElement.GetRawText());
    }

    public override JsonDocument? ReadJson(JsonReader reader, Type objectType, JsonDocument? existingValue, bool hasExistingValue,
        Newtonsoft.Json.JsonSerializer serializer) =>
        reader.TokenType == JsonToken.Null ? null : JsonDocument.Parse(JToken.Load(reader).ToString(Formatting.None));
}
