/*
 * Abstract base for logger connection settings. It declares no members, so subclasses carry every
 * field.
 */
using System.Runtime.Serialization;

namespace jalridex.mdss.eventbus;

[DataContract]
public abstract class ExternalLoggerConnectionSettingsRpcMessage
{
    protected ExternalLoggerConnectionSettingsRpcMessage()
    {
    }
}
