using System.Reflection;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// The event bus serializes messages with Newtonsoft.Json, which ignores the [JsonDerivedType]
/// attributes of an abstract message type. This converter carries the subtype the same way: a
/// "$type" property holding the discriminator the attributes give.
/// </summary>
internal sealed class DerivedTypeJsonConverter : Newtonsoft.Json.JsonConverter
{
    private const string Discriminator = "$type";

    public override bool CanConvert(Type objectType) => objectType.IsAbstract;

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, Newtonsoft.Json.JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        var json = JObject.Load(reader);
        var name = json.Value<string>(Discriminator);
        var derivedType = objectType.GetCustomAttributes<JsonDerivedTypeAttribute>()
                              .FirstOrDefault(a => Equals(a.TypeDiscriminator, name))?.DerivedType
                          ?? throw new JsonSerializationException($"Unknown {objectType.Name} type '{name}'.");
        json.Remove(Discriminator);

        // Populate fills the subtype without looking up this converter again.
        var value = Activator.CreateInstance(derivedType)!;
        serializer.Populate(json.CreateReader(), value);
        return value;
    }

    public override void WriteJson(JsonWriter writer, object? value, Newtonsoft.Json.JsonSerializer serializer)
    {
        if (value is null)
        {
            writer.WriteNull();
            return;
        }

        var attribute = value.GetType().BaseType!.GetCustomAttributes<JsonDerivedTypeAttribute>()
            .First(a => a.DerivedType == value.GetType());
        writer.WriteStartObject();
        writer.WritePropertyName(Discriminator);
        writer.WriteValue(attribute.TypeDiscriminator);
        foreach (var property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            writer.WritePropertyName(property.Name);
            serializer.Serialize(writer, property.GetValue(value));
        }

        writer.WriteEndObject();
    }
}
