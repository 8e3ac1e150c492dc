using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Event sent to the job dispatcher service to queue a job that will decrypt the given file.
    /// </summary>
    [DataContract]
    public sealed class RequestRevertEncryptedObjectEvent : EventBusInternalMessage
    {
        /// <summary>
        /// Neither argument is null-checked, so a null id is sent as it is.
        /// </summary>
        public RequestRevertEncryptedObjectEvent(string userId, string objectId)
        {
            UserId = userId;
            ObjectId = objectId;
        }

        /// <summary>
        /// With no Name set, the member name becomes the serialized field name.
        /// </summary>
        [DataMember]
        public string UserId { get; set; }
        
        [DataMember]
        public string ObjectId { get; set; }
    }
}
