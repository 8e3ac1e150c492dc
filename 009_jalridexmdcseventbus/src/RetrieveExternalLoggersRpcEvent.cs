/*
 * Message with no fields of its own; only the inherited Id and Created travel.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class RetrieveExternalLoggersRpcEvent: EventBusInternalMessage
{

}
