using System.Text.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Bus messages are written with Newtonsoft, which knows nothing of System.Text.Json's JsonElement
/// (the Content and ListContent of the query messages); this writes an element as the JSON it
/// holds and reads it back into one, so it crosses the bus intact.
/// </summary>
internal sealed class JsonElementNewtonsoftConverter : Newtonsoft.Json.JsonConverter
{
    public static readonly JsonSerializerSettings Settings = new() { Converters = { new JsonElementNewtonsoftConverter() } };

    public override bool CanConvert(Type objectType) => objectType == typeof(JsonElement) || objectType == typeof(JsonElement?);

    public override void WriteJson(JsonWriter writer, object? value, Newtonsoft.Json.JsonSerializer serializer)
    {
        if (value is JsonElement { ValueKind: not JsonValueKind.Undefined } element)
            writer.WriteRawValue(element.GetRawText());
        else
            writer.WriteNull();
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, Newtonsoft.Json.JsonSerializer serializer)
    {
        var dateParseHandling = reader.DateParseHandling;
        reader.DateParseHandling = DateParseHandling.None;
        var token = JToken.Load(reader);
        reader.DateParseHandling = dateParseHandling;
        if (token.Type == JTokenType.Null)
            return objectType == typeof(JsonElement?) ? null : default(JsonElement);
        using var document = JsonDocument.Parse(token.ToString(Formatting.None));
        return document.RootElement.Clone();
    }
}
