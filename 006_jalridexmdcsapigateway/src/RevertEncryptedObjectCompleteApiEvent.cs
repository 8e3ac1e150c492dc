using System.Runtime.Serialization;
using jalridex.mdcs.models;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Event received when the decryption File Operation is completed on the worker node that runs the DLP service.
    /// </summary>
    [DataContract]
    public sealed class RevertEncryptedObjectCompleteApiEvent : EventBusInternalMessage
    {        
        /// <summary>
        /// ObjectId and UserId carry the values the gateway sent in
        /// RequestRevertEncryptedObjectEvent, so the completion can be matched to the original
        /// request.
        /// </summary>
        [DataMember(Name = "ObjectId")]
        public string ObjectId { get; set; }

        [DataMember(Name = "UserId")]
        public string UserId { get; set; }

        /// <summary>
        /// DecryptStatus reports the outcome state; Result holds the decryption details.
        /// </summary>
        [DataMember(Name = "DecryptStatus")]
        public TriggeredActionStatus DecryptStatus { get; set; }

        [DataMember(Name = "Result")]
        public RevertEncryptionResult Result { get; set; }
    }
}
