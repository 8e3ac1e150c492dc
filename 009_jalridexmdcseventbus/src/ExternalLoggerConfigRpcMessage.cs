/*
 * Data contracts for an external logger's configuration as it travels over RPC: an id, an enabled
 * flag, a logger type and connection settings. The settings are declared as an abstract base with
 * one known subtype, which carries syslog-over-UDP fields. KnownType lets DataContractSerializer
 * accept that subtype where the base is declared. The JsonConverter attribute sends
 * Newtonsoft.Json handling of the base through DerivedTypeNameJsonConverter.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus
{
    [DataContract]
    public sealed class ExternalLoggerConfigRpcMessage
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public bool IsEnabled { get; set; }
        [DataMember]
        public jalridex.mdcs.models.ExternalLoggerType LoggerType { get; set; }
        [DataMember]
        public ExternalLoggerConnectionSettingsRpcMessage ConnectionSettings { get; set; }
    }

    /// <summary>
    /// The base has no members, so all data lives in subclasses. Any new subtype needs its own
    /// KnownType entry here before DataContractSerializer will accept it in ConnectionSettings.
    /// </summary>
    [DataContract]
    [KnownType(typeof(SyslogUdpConnectionSettingsRpcMessage))]
    [Newtonsoft.Json.JsonConverter(typeof(jalridex.mdcs.common.DerivedTypeNameJsonConverter))]
    public abstract class ExternalLoggerConnectionSettingsRpcMessage
    {
    }

    [DataContract]
    public sealed class SyslogUdpConnectionSettingsRpcMessage : ExternalLoggerConnectionSettingsRpcMessage
    {
        [DataMember]
        public string ServerAddress { get; set; }
        [DataMember]
        public int Port { get; set; }
        [DataMember]
        public jalridex.mdcs.models.SyslogFacility Facility { get; set; }
        [DataMember]
        public jalridex.mdcs.models.SyslogOutputFormat Format { get; set; }
    }
}
