/*
 * Reads a JSON object into the DiscoveryInformation subclass that its keys point to, because the
 * declared type alone does not say which subclass it is. CanWrite is false, so Newtonsoft writes
 * these values with its default serialization and WriteJson is never reached.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalridex.mdss.discovery;

/// <summary>
/// Messages travel through Newtonsoft without type names, so a field declared as DiscoveryInformation
/// is restored as the subclass whose own fields the JSON carries.
/// </summary>
public sealed class DiscoveryInformationJsonConverter : JsonConverter
{
    public override bool CanWrite => false;

    public override bool CanConvert(Type objectType) => typeof(DiscoveryInformation).IsAssignableFrom(objectType);

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        var json = JObject.Load(reader);
        // A requested subclass is used as is. For the base type the keys are checked in order
        // ObjectMetadata, DirectoryDetails, ObjectDiscoveryType, and the first match wins. After
        // that, a missing, null or Storage DiscoveryMode gives StorageDiscoveryInformation. For
        // example, {"DiscoveryMode":null} becomes StorageDiscoveryInformation, while any other
        // mode stays the base type. Key lookups are case-sensitive.
        var type = objectType != typeof(DiscoveryInformation) ? objectType
            : json.ContainsKey(nameof(ObjectDiscoveryInformation.ObjectMetadata)) ? typeof(ObjectDiscoveryInformation)
            : json.ContainsKey(nameof(DirectoryDiscoveryInformation.DirectoryDetails)) ? typeof(DirectoryDiscoveryInformation)
            : json.ContainsKey(nameof(ObjectDatabaseDiscoveryInformation.ObjectDiscoveryType)) ? typeof(ObjectDatabaseDiscoveryInformation)
            : json.Value<int?>(nameof(DiscoveryInformation.DiscoveryMode)) is null or (int)DiscoveryMode.Storage ? typeof(StorageDiscoveryInformation)
            : typeof(DiscoveryInformation);

        var value = Activator.CreateInstance(type)!;
        // Populate fills the created instance in place. Deserializing into the same type would
        // route back into this converter. Activator needs a parameterless constructor on the
        // chosen type.
        serializer.Populate(json.CreateReader(), value);
        return value;
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) => throw new NotSupportedException();
}
