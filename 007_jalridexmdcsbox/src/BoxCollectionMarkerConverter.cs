/*
 * Deserializes a Box marker-paged listing into a BoxCollectionMarkerBased<BoxItem>. The collection
 * converter pulls out the required entries array and the optional next_marker, then hands the
 * entries to BoxItemConverter. That converter reads each item's type field and builds the matching
 * concrete class. Writing bypasses both converters by serializing with a fresh default serializer.
 */
using Box.V2.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalridex.mdcs.box;

internal sealed class BoxCollectionMarkerConverter : JsonConverter<BoxCollectionMarkerBased<BoxItem>>
{
    public override void WriteJson(JsonWriter writer, BoxCollectionMarkerBased<BoxItem> value, JsonSerializer serializer)
    {
        // A new serializer with default settings is used instead of the passed one, so the
        // caller's settings and converters do not shape the output.
        new JsonSerializer().Serialize(writer, value);
    }

    public override BoxCollectionMarkerBased<BoxItem> ReadJson(JsonReader reader, Type objectType, BoxCollectionMarkerBased<BoxItem>? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        var obj = JObject.Load(reader);

        // Property lookups are ordinal, so "Entries" or "ENTRIES" would not match and the read
        // fails.
        if(!obj.TryGetValue("entries", StringComparison.Ordinal, out var entriesResponse))
        {
            throw new JsonException("Deserialization failed! Unable to get Box entries");
        }

        // next_marker is optional; when it is absent the out token is null and NextMarker stays
        // null.
        obj.TryGetValue("next_marker", StringComparison.Ordinal, out var nextMarkerResponse);
        // Entries are turned back into text and parsed again with BoxItemConverter, so each one
        // becomes a file, folder or web link.
        var entries = JsonConvert.DeserializeObject<List<BoxItem>>(entriesResponse.ToString(), new BoxItemConverter());

        var boxItems = new BoxCollectionMarkerBased<BoxItem>
        {
            Entries = entries!,
            NextMarker = nextMarkerResponse?.ToString()
        };

        return boxItems;
    }
}

internal sealed class BoxItemConverter : JsonConverter<BoxItem>
{
    public override void WriteJson(JsonWriter writer, BoxItem value, JsonSerializer serializer)
    {
        new JsonSerializer().Serialize(writer, value);
    }

    public override BoxItem ReadJson(JsonReader reader, Type objectType, BoxItem? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        JObject obj = JObject.Load(reader);

        if(!obj.TryGetValue("type", StringComparison.Ordinal, out JToken? boxTypeToken))
        {
            throw new JsonException("Deserialization failed! Unable to get Box item type");
        }

        var boxType = boxTypeToken != null ? boxTypeToken.Value<string>() : throw new ArgumentNullException(nameof(boxTypeToken));

        // Example: {"type":"folder",...} becomes a BoxFolder; any other type value, including a
        // JSON null type, reaches the default arm and throws.
        return boxType switch
        {
            "file" => JsonConvert.DeserializeObject<BoxFile>(obj.ToString())!,
            "folder" => JsonConvert.DeserializeObject<BoxFolder>(obj.ToString())!,
            "web_link" => JsonConvert.DeserializeObject<BoxWebLink>(obj.ToString())!,
            _ => throw new ArgumentOutOfRangeException(nameof(boxType), boxType, null)
        };
    }
}
