/*
 * Reply to a modify request: a result code that names success or the specific reason for failure,
 * plus a config using the same message type as the request.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.logging.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public sealed class ModifyExternalLoggerRpcResponse : RpcResponse
{
    public enum ResultType
    {
        /// <summary>
        /// Success is the first member and so has the value 0, which means a response whose Result
        /// is never assigned reads as Success.
        /// </summary>
        Success,
        Failed,
        FailedToTestConfiguration,
        FailedSameConfiguration,
        FailedAlreadyEnabledDisabled,
        FailedNotFound,
        FailedNumberOfIntegrationsExceeded
    }

    public ResultType Result { get; set; }

    public ExternalLoggerConfigRpcMessage? Config { get; set; }
}
