using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// The fields of an EventBridge S3 object event that the webhook reads.
    /// </summary>
    [DataContract]
    public sealed class AwsEventBridgeEvent
    {
        [DataMember] public string Bucket { get; set; }
        [DataMember] public string Region { get; set; }
        [DataMember] public AwsEventBridgeObject Object { get; set; }
    }

    [DataContract]
    public sealed class AwsEventBridgeObject
    {
        [DataMember] public string Key { get; set; }
    }
}
