/*
 * Builds workflow validation RPC responses for scan pools. It logs and returns one fixed error
 * response for deserialization failures and unknown operation types. It also converts a
 * HandlerResponse into the RPC type, carrying an optional scan pool payload. It mirrors the scan
 * instance helper, differing only in response type and log wording.
 */
using jalridex.mdcs.common;

using jalridex.mdss.eventbus.common;

using Serilog;

namespace jalridex.mdss.workflowmanager.service;

internal static class WorkflowValidationScanPoolResponseHelper
{
    internal static WorkflowValidationScanPoolRpcResponse DeserializationFailed<TEvent>(TEvent? _ = default)
    {
        Log.Error("Unable to deserialize {EventType} for workflow validation", typeof(TEvent).Name);
        return ScanPoolError();
    }

    internal static WorkflowValidationScanPoolRpcResponse UnknownOperationType(
        ValidatedEventOperationType operationType)
    {
        Log.Error("Unknown operation type ({OperationType}) for workflow validation scan pool event", operationType);
        return ScanPoolError();
    }

    internal static WorkflowValidationScanPoolRpcResponse ScanPoolError() =>
        new()
        {
            Result = RpcResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = "An error occurred",
        };

    /// <summary>
    /// This extension has the same receiver and parameters as the scan instance helper's
    /// ToRpcResponse in the same namespace. C# overload resolution ignores return types, so calls
    /// must name the helper class rather than use extension syntax.
    /// </summary>
    internal static WorkflowValidationScanPoolRpcResponse ToRpcResponse(this HandlerResponse result,
        string? scanPoolResponse = null) =>
        new()
        {
            Result = (RpcResponse.ResultType)result.Result,
            ResponseKey = result.ResponseKey,
            ResponseMessage = result.ResponseMessage,
            ResponseMessageParams = result.ResponseMessageParams,
            ScanPoolResponse = scanPoolResponse,
        };
}
