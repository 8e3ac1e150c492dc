/*
 * Describes one external logger configuration: its id, on/off flag, logger type and connection
 * settings. ConnectionSettings is typed as the abstract base, so the concrete subclass assigned
 * decides which fields travel.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdss.eventbus;

[DataContract]
public sealed class ExternalLoggerConfigRpcMessage
{
    [DataMember]
    public string Id { get; set; }
    
    [DataMember]
    public bool IsEnabled { get; set; }

    [DataMember]
    public ExternalLoggerType LoggerType { get; set; }

    [DataMember]
    public ExternalLoggerConnectionSettingsRpcMessage ConnectionSettings { get; set; }
}
