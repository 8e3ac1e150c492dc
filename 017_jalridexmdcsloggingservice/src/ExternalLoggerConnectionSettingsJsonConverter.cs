/*
 * Reads polymorphic connection settings from JSON by checking which address property is present.
 * Writes them using the value's runtime type.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using jalridex.mdcs.common;

namespace jalridex.mdcs.logging.service;

internal sealed class ExternalLoggerConnectionSettingsJsonConverter : JsonConverter<ExternalLoggerConnectionSettings>
{
    public override ExternalLoggerConnectionSettings? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // The value is first parsed into a document so its properties can be inspected before a
        // concrete type is chosen.
        using (JsonDocument document = JsonDocument.ParseValue(ref reader))
        {
            JsonElement root = document.RootElement;

            if (!(root.TryGetProperty("ServerAddress", out _) || root.TryGetProperty("ServerAddressWithPortList", out _)))
            {
                throw new JsonException("Unknown ExternalLoggerConnectionSettingsSql type.");
            }

            // ServerAddress is checked first, and any object that has it is read as
            // SyslogUdpConnectionSettings. Only objects without it can be read as Kafka settings.
            if (root.TryGetProperty("ServerAddress", out _))
            {
                return JsonParser<SyslogUdpConnectionSettings>.Deserialize(root, options);
            }

            if (root.TryGetProperty("ServerAddressWithPortList", out _))
            {
                return JsonParser<KafkaConnectionSettings>.Deserialize(root, options);
            }

            throw new JsonException("Unknown ExternalLoggerConnectionSettingsSql type.");
        }
    }

    public override void Write(Utf8JsonWriter writer, ExternalLoggerConnectionSettings value, JsonSerializerOptions options)
    {
        // Passing value.GetType() writes the subclass properties, because the base type declares
        // none.
        JsonSerializer.Serialize(writer, value, value.GetType(), options);
    }
}
