/*
 * Declares no members of its own, so only the message type and whatever the base class holds reach
 * the receiver.
 */
using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus;

[DataContract]
public sealed class RetrieveExternalLoggersRpcEvent : EventBusInternalMessage
{
}
