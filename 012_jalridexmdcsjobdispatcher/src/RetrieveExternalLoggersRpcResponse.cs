/*
 * Reply that lists external logger configuration messages in Entries; Entries is null, not empty,
 * when an instance comes from the parameterless constructor and the property is never assigned.
 */
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.job.dispatcher
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
    public sealed class RetrieveExternalLoggersRpcResponse : RpcResponse
    {
        public IEnumerable<ExternalLoggerConfigRpcMessage> Entries { get; set; }
        public RetrieveExternalLoggersRpcResponse()
        {
        }
    }
}
