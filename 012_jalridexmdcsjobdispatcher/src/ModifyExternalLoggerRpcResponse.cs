/*
 * Reply to an external logger change: Result reports the outcome and Config carries a logger
 * configuration message. Result defaults to Success, the first enum member with value 0, so a
 * reply whose Result is never set reads as success.
 */
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.job.dispatcher
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
    public sealed class ModifyExternalLoggerRpcResponse : RpcResponse
    {
        public enum ResultType
        {
            Success,
            Failed,
            FailedToTestConfiguration,
            FailedSameConfiguration,
            FailedAlreadyEnabledDisabled,
            FailedNotFound,
            FailedNumberOfIntegrationsExceeded
        }
        public ResultType Result { get; set; }

        public ExternalLoggerConfigRpcMessage Config { get; set; }
        public ModifyExternalLoggerRpcResponse()
        {
        }
    }
}
