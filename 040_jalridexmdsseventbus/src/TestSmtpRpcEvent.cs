/*
 * Pairs an SMTP configuration with a recipient string in one message.
 */
using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus;

[DataContract]
public sealed class TestSmtpRpcEvent : EventBusInternalMessage
{
    [DataMember]
    public SmtpRpcMessage SmtpConfiguration { get; set; }

    [DataMember]
    public string Recipient { get; set; }
}
