/*
 * Carries an event's id and metadata, rejecting null for either; ObjectId is an alias of Id that
 * both JSON serializers skip.
 */
namespace jalridex.mdss.discovery
{
    [Serializable]
    public sealed class EventBasedDiscoveryInformation(string id, string eventMetadata)
    {
        public string Id { get; set; } = id ?? throw new ArgumentNullException(nameof(id));

        [Newtonsoft.Json.JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
        public string ObjectId { get => Id; set => Id = value; }

        public string EventMetadata { get; set; } = eventMetadata ?? throw new ArgumentNullException(nameof(eventMetadata));
    }
}
