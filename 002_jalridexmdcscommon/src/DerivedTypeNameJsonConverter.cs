using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalridex.mdcs.common;

/// <summary>
/// The event buses serialize messages with Newtonsoft.Json, which ignores an abstract message part's [JsonDerivedType]
/// and [KnownType] attributes. This converter carries the subtype as a "$type" property holding the subtype's class
/// name, one of the types those attributes list: the form the logging service and the web API exchange external
/// logger settings in.
/// </summary>
public sealed class DerivedTypeNameJsonConverter : Newtonsoft.Json.JsonConverter
{
    private const string Discriminator = "$type";

    public override bool CanConvert(Type objectType) => objectType.IsAbstract;

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, Newtonsoft.Json.JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        var json = JObject.Load(reader);
        var name = json.Value<string>(Discriminator);
        var derivedType = objectType.GetCustomAttributes<JsonDerivedTypeAttribute>().Select(a => a.DerivedType)
                              .Concat(objectType.GetCustomAttributes<KnownTypeAttribute>().Select(a => a.Type))
                              .FirstOrDefault(t => t.Name == name || t.FullName == name?.Split(',')[0])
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

        writer.WriteStartObject();
        writer.WritePropertyName(Discriminator);
        writer.WriteValue(value.GetType().Name);
        foreach (var property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            writer.WritePropertyName(property.Name);
            serializer.Serialize(writer, property.GetValue(value));
        }

        writer.WriteEndObject();
    }
}
