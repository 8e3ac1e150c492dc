using System.Dynamic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Reads and writes DlpInfo.Hits, a JSON object whose property names are the DLP categories,
/// as an ExpandoObject whose values are DlpInfoHit.
/// </summary>
public sealed class DlpInfoConverter : JsonConverter<object>
{
    public override object? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        IDictionary<string, object?> hits = new ExpandoObject();
        foreach (var (name, hit) in JsonSerializer.Deserialize<Dictionary<string, DlpInfoHit?>>(ref reader, options) ?? [])
        {
            hits[name] = hit;
        }

        return hits;
    }

    /// <summary>
    /// An empty map is written as null, like a missing one.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
    {
        if (value is not IDictionary<string, object?> { Count: > 0 } hits)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        foreach (var (name, hit) in hits)
        {
            writer.WritePropertyName(name);
            JsonSerializer.Serialize(writer, hit as DlpInfoHit, options);
        }

        writer.WriteEndObject();
    }
}
