/*
 * Reads a storage message from JSON by loading it into a JObject, reading the nested
 * StorageType.ProtocolType number, and then deserializing the same text either as a
 * BoxStorageMessage or as a plain StorageMessage. Writing goes through a JToken built from the
 * value, so both subtypes are written with all their properties.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalridex.mdss.remediations.box.service
{
    /// <summary>
    /// Used to deserialize the storage messages
    /// </summary>
    internal sealed class BoxStorageMessageConverter : JsonConverter<StorageMessage>
    {
        public override void WriteJson(JsonWriter writer, StorageMessage value, JsonSerializer serializer)
        {
            JToken.FromObject(value).WriteTo(writer);
        }

        public override StorageMessage ReadJson(JsonReader reader, Type objectType, StorageMessage existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            JObject item = JObject.Load(reader);

            JToken? storageProtocolToken = item.SelectToken("StorageType.ProtocolType");

            int protocolType;

            if (storageProtocolToken != null)
            {
                protocolType = storageProtocolToken.Value<int>();
            }
            else
            {
                throw new ArgumentNullException(nameof(storageProtocolToken));
            }

            // Only the BoxSdk protocol number selects the Box-specific type. Any other number
            // falls through to the base StorageMessage.
            if (protocolType == (int)ProtocolType.BoxSdk)
            {
                return JsonConvert.DeserializeObject<BoxStorageMessage>(item.ToString())!;
            }

            return JsonConvert.DeserializeObject<StorageMessage>(item.ToString())!;
        }
    }
}
