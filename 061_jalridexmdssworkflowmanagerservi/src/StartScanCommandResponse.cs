/*
 * Response for the start-scan command. It adds the created scan's id to the inherited result,
 * message and key, and its factory methods give each outcome a fixed key and message pair.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Response")]
internal sealed class StartScanCommandResponse : HandlerResponse
{
    /// <summary>
    ///  Gets the id of the scan.
    /// </summary>
    internal string? ScanId { get; init; }

    /// <summary>
    /// The only factory that sets ScanId; the handler calls it only after a non-blank id has come
    /// back from adding the scan.
    /// </summary>
    internal static StartScanCommandResponse CreateSuccessResponse(string scanId)
    {
        return new StartScanCommandResponse
        {
            ScanId = scanId,
            Result = ResultType.Ok,
            ResponseMessage = "Successful request",
            ResponseKey = "REST_API_MSG_SUCCESS"
        };
    }

    /// <summary>
    /// Always BadRequest, with a general key, for failures that have no more specific message.
    /// </summary>
    internal static StartScanCommandResponse CreateGenericErrorResponse()
    {
        return new StartScanCommandResponse
        {
            Result = ResultType.BadRequest,
            ResponseMessage = "An error occurred",
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
        };
    }
    /// <summary>
    /// The caller picks the result type, so the same key and message can go with different status
    /// codes.
    /// </summary>
    internal static StartScanCommandResponse CreateInvalidStorageIdErrorResponse(ResultType result)
    {
        return new StartScanCommandResponse
        {
            Result = result,
            ResponseKey = "REST_API_MSG_START_SCAN_FAILED_INVALID_STORAGE_ID",
            ResponseMessage = "We were unable to start the scan because the provided Storage ID is invalid."
        };
    }
    
    internal static StartScanCommandResponse CreateNotOperationalErrorResponse(ResultType result)
    {
        return new StartScanCommandResponse
        {
            Result = result,
            ResponseKey = "REST_API_MSG_START_SCAN_FAILED_STORAGE_NOT_OPERATIONAL",
            ResponseMessage = "Failed to start scan. The storage is not operational.",
        };
    }

    /// <summary>
    /// Like the other error factories, this takes the result type from the caller; the start
    /// handler passes BadRequest.
    /// </summary>
    internal static StartScanCommandResponse CreateProtocolNotEnabledErrorResponse(ResultType result)
    {
        return new StartScanCommandResponse
        {
            Result = result,
            ResponseKey = "REST_API_MSG_FAILED_ACTION_PROTOCOL_TYPE_NOT_ENABLED",
            ResponseMessage = "Failed to start scan. The requested storage type is not enabled."
        };
    }

}
