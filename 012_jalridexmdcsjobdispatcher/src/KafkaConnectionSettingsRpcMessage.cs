/*
 * Connection settings subtype with a server address list, a topic and a configuration, all
 * strings; Topic is init-only, so it can be set only when the object is created.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.job.dispatcher
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
    public sealed class KafkaConnectionSettingsRpcMessage:ExternalLoggerConnectionSettingsRpcMessage
    {
        public string ServerAddressWithPortList { get; set; }

        public string Topic { get; init; }

        public string Configuration { get; set; }
        public KafkaConnectionSettingsRpcMessage()
        {
        }
    }
}
