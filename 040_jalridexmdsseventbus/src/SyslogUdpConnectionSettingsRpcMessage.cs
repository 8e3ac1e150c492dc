/*
 * Concrete connection settings for a syslog target: server address, port, facility and output
 * format.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdss.eventbus;

[DataContract]
public sealed class SyslogUdpConnectionSettingsRpcMessage : ExternalLoggerConnectionSettingsRpcMessage
{
    [DataMember]
    public string ServerAddress { get; set; }

    /// <summary>
    /// Port is a plain int with no range check here, and it is 0 when unset.
    /// </summary>
    [DataMember]
    public int Port { get; set; }

    [DataMember]
    public SyslogFacility Facility { get; set; }
    
    [DataMember]
    public SyslogOutputFormat Format { get; set; }
}
