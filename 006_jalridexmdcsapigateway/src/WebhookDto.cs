using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Base class for parsing webhook events
    /// </summary>
    public abstract class WebhookEvent
    {
        protected WebhookEvent()
        {
        }
    }

    /// <summary>
    /// ObjectPath names the object that a webhook event refers to.
    /// </summary>
    [DataContract]
    public sealed class WebHookMetadata
    {
        [DataMember]
        public string? ObjectPath { get; set; }
    }

}
