using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalridex.mdcs.eventbus
{
    /// <summary>
    /// Carries the subtype of an abstract message part as a "$type" property holding the subtype's class name, one of
    /// the base's [KnownType]s: the form the logging service reads and writes for external logger settings.
    /// </summary>
    internal sealed class KnownTypeNameJsonConverter : JsonConverter
    {
        private const string Discriminator = "$type";

        public override bool CanConvert(Type objectType) => objectType.IsAbstract;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var json = JObject.Load(reader);
            var name = json.Value<string>(Discriminator);
            var derivedType = objectType.GetCustomAttributes<KnownTypeAttribute>().Select(a => a.Type)
                                  .FirstOrDefault(t => t.Name == name || t.FullName == name?.Split(',')[0])
                              ?? throw new JsonSerializationException($"Unknown {objectType.Name} type '{name}'.");
            json.Remove(Discriminator);
            var value = Activator.CreateInstance(derivedType);
            serializer.Populate(json.CreateReader(), value);
            return value;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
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
}
