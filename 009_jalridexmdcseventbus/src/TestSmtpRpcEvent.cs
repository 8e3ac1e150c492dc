/*
 * Bus message for an SMTP test, holding the settings to use and the recipient.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus
{
    [DataContract]
    public sealed class TestSmtpRpcEvent : EventBusInternalMessage
    {
        [DataMember]
        public SmtpRpcMessage SmtpConfiguration { get; set; }
        [DataMember]
        public string Recipient { get; set; }
    }
}
