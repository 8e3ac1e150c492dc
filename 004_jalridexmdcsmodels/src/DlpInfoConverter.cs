/*
 * Reads and writes the DLP hits object as an ExpandoObject whose member names are the JSON
 * property names and whose values are DlpInfoHit instances. On read, a JSON null gives an empty
 * expando, and each property value is deserialized as DlpInfoHit. On write, a null or empty
 * dictionary is emitted as JSON null, so an empty hits object reads back as an empty expando
 * rather than being absent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalridex.mdcs.models;

/// <summary>
/// Created because of support json response with dynamic property names for dlp hits like the following:
/// <code>
///     "Hits":{
///      "0":     {"d673e747-4b01-4053-b0fb-be01bfb0c4a1”:{"Hits”:173,"DisplayName”:"SwIFT BIC Code"}},
///      "1":     {"2013f442-3931-4ba3-bc26-3479ab099cf2”:{"Hits”:1,"DisplayName”:"Quoted Normalized HTTP URL"}},
///      "2":     {"a745808f-98f2-4399-92ab-1ffc255718a8”:{"Hits”:7,"DisplayName”:"Hex Encoded String"}},
///      "3”:{"5f710009-34bb-43ed-8684-a56ca8ffe933”:{"Hits”:15,"DisplayName”:"US Social Security Number (SSN)"}},
///      "4”:{"7c7e5a07-0593-4db5-9749-221df255784a”:{"Hits”:15,"DisplayName”:"CCN (Plain)"}}
///      }
/// </code>
/// </summary>
internal sealed class DlpInfoConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        // Only ExpandoObject targets are handled, so the converter applies only to members of that
        // type.
        return objectType == typeof(System.Dynamic.ExpandoObject);
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        IDictionary<string, object> expandoDict = new System.Dynamic.ExpandoObject() as IDictionary<string, object>;
        if (reader.TokenType == JsonToken.Null)
        {
            return expandoDict;
        }

        var jObject = JObject.Load(reader);
        foreach (var jObjectProperty in jObject.Properties())
        {
            // Every value is typed as DlpInfoHit whatever its key, so each entry must fit that
            // shape.
            DlpInfoHit value = jObjectProperty.Value.ToObject<DlpInfoHit>();
            AddProperty(expandoDict, jObjectProperty.Name, value);
        }

        return expandoDict;
    }

    private static void AddProperty(IDictionary<string, object> expandoDict, string propertyName, object propertyValue)
    {
        // A repeated key overwrites the earlier entry, so the last occurrence wins and Add does
        // not throw.
        if (expandoDict.ContainsKey(propertyName))
        {
            expandoDict[propertyName] = propertyValue;
        }
        else
        {
            expandoDict.Add(propertyName, propertyValue);
        }
    }

    public override bool CanWrite => true;

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        IDictionary<string, object>? expandoObject = value as IDictionary<string, object>;
        if (expandoObject == null || expandoObject.Count == 0)
        {
            writer.WriteNull();
        }
        else
        {
            writer.WriteStartObject();
            foreach (var (propertyName, propertyValue) in expandoObject)
            {
                // An entry that is not a DlpInfoHit becomes null after the cast and is written as
                // JSON null.
                var v = propertyValue as DlpInfoHit;
                writer.WritePropertyName(propertyName);
                serializer.Serialize(writer, v);
            }

            writer.WriteEndObject();
        }
    }
}
