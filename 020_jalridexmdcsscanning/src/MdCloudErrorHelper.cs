/*
 * Turns a failed scan-start reply, already parsed into a ScanInstanceRequestResult, into a Failure
 * InitiateScanCommandResponse whose ResponseKey and message depend on the reply's Code. For the
 * limit-style codes it first writes a flag into the hash cache, keyed by the request's ScanId and
 * ScanInstanceId and kept for 30 minutes, so later scan requests for that pair can be held back
 * until it lapses. Every branch returns Failure, and the default branch neither writes the cache
 * nor logs.
 */
using System.Net;
using jalridex.mdcs.common;
using jalridex.mdss.caching;

namespace jalridex.mdcs.scanning;

/// <summary>
/// Keeps no state of its own; the only shared state it touches is the cache service passed in by
/// the caller.
/// </summary>
internal static class MdCloudErrorHelper
{
    /// <summary>
    /// The switch compares Code against these values by exact string equality, so a code not listed
    /// here goes to the default branch.
    /// </summary>
    private const string TooManyConnectionsCode = "429002";
    private const string ScanLimitExceededCode = "400039";
    private const string ScanLimitReachedCode = "429000";
    private const string ScanThrottleLimitCode = "429001";

    /// <summary>
    /// The status code and raw body are used only in log and exception text; the branch is chosen
    /// from scanInstanceRequestResult.Code alone, so a matching Code takes the same path whatever
    /// the HTTP status. The returned Task completes only after any cache write, so the flag is
    /// already stored when the caller gets the response.
    /// </summary>
    public static async System.Threading.Tasks.Task<InitiateScanCommandResponse> HandleFailedToInitiateScanMdCloudException(HttpStatusCode statusCode, string responseString, ICacheHashService cacheHashService, ScanInstanceRequestResult scanInstanceRequestResult, ScanRequest scanRequest, CancellationToken cancellationToken)
    {
        // Built once for all branches: the request's own log template with a leading newline when
        // LogDetails is set, otherwise a template holding only Filename. Only its DataObjects
        // reach the log calls below.
        TemplateLog fileTemplateLog = scanRequest.LogDetails is not null
        ? new TemplateLog("\n" + scanRequest.LogDetails.Template, scanRequest.LogDetails.DataObjects)
        : new TemplateLog("\nfileName {objectName}", [scanRequest.Filename]);

        switch (scanInstanceRequestResult.Code)
        {
            // The cache write is awaited before logging, so if Set throws, nothing is logged and
            // the exception leaves this method instead of a response.
            case ScanLimitExceededCode:
                // Set cache to avoid forwarding scan requests until limit is reset
                await SetScanInstanceApiKeyLimitCache(scanRequest, cacheHashService, cancellationToken);


                Serilog.Log.Warning("{NameOfMethod}: Scan request for file {FileTemplate} failed. Scan limit exceeded. \nStatusCode: {StatusCode} \nResponse string: {ResponseString}", nameof(InitiateScanCommandHandler), fileTemplateLog.DataObjects, statusCode, responseString);

                return new InitiateScanCommandResponse
                {
                    Result = InitiateScanCommandResponse.ResultType.Failure,
                    ResponseKey = "REST_API_MSG_SCAN_INSTANCE_LIMIT_EXCEEDED",
                    ResponseMessage = "The Scan Instance scan limit has been exceeded for the current API Key.",
                    Exception = new ScanFailedException("Scan request for file " + scanRequest.Filename + " failed. Scan limit exceeded. \n" + ScanInstanceErrorHelper.FormatScanContext(scanInstanceRequestResult, scanRequest))
                };

            case ScanLimitReachedCode:
                // Set cache to avoid forwarding scan requests until limit is cleared
                await SetScanInstanceApiKeyLimitCache(scanRequest, cacheHashService, cancellationToken);

                Serilog.Log.Warning("{NameOfMethod}: Scan request for file {FileTemplate} failed. Scan limit reached. \nStatusCode: {StatusCode} \nResponse string: {ResponseString}", nameof(InitiateScanCommandHandler), fileTemplateLog.DataObjects, statusCode, responseString);
                return new InitiateScanCommandResponse
                {
                    Result = InitiateScanCommandResponse.ResultType.Failure,
                    ResponseKey = "REST_API_MSG_SCAN_INSTANCE_LIMIT_REACHED",
                    ResponseMessage = "The Scan Instance has reached its maximum number of concurrent scans for the current API Key.",
                    Exception = new ScanFailedException("Scan request for file " + scanRequest.Filename + " failed. Scan limit reached. \n" + ScanInstanceErrorHelper.FormatScanContext(scanInstanceRequestResult, scanRequest))
                };

            // Unlike the other limit codes, this one logs first and writes the cache only for some
            // messages, so a throttle reply always gets its warning even if the later cache write
            // fails.
            case ScanThrottleLimitCode:
                Serilog.Log.Warning("{NameOfMethod}: Scan request for file {FileTemplate} failed. Throttle rate limit encountered. \nStatusCode: {StatusCode} \nResponse string: {ResponseString}", nameof(InitiateScanCommandHandler), fileTemplateLog.DataObjects, statusCode, responseString);

                // Checking against "per hour" message specifically to query the cache until the limit is reset
                // as the hourly limit affects the API Key and not the file, so retrying other scan in a different node will also trigger the same error.
                // Only add cache if there is a max limit per user.
                if (scanInstanceRequestResult.Error.Contains("per hour", StringComparison.OrdinalIgnoreCase))
                {
                    // Example: an Error text ending in "requests Per Hour" matches
                    // case-insensitively, so the flag is set and the key ends in _NO_RETRY; a text
                    // without "per hour" takes the else branch with no cache write.
                    await SetScanInstanceApiKeyLimitCache(scanRequest, cacheHashService, cancellationToken);

                    // Both throttle branches build the exception text from FileId rather than
                    // Filename and include the status and body, unlike the other branches.
                    return new InitiateScanCommandResponse
                    {
                        Result = InitiateScanCommandResponse.ResultType.Failure,
                        ResponseKey = "REST_API_MSG_SCAN_INSTANCE_THROTTLE_LIMIT_EXCEEDED_NO_RETRY",
                        ResponseMessage = "The Scan Instance is currently unavailable due to an excessive number of requests. Please try again later.",
                        Exception = new ScanFailedException($"Scan request for file {scanRequest.FileId} failed. Throttle rate limit encountered. \nStatusCode: {statusCode} \nResponse string: {responseString} \n{ScanInstanceErrorHelper.FormatScanContext(scanInstanceRequestResult, scanRequest)}")
                    };
                }
                else
                {
                    // No need to set cache as other request within the next second might be successful
                    return new InitiateScanCommandResponse
                    {
                        Result = InitiateScanCommandResponse.ResultType.Failure,
                        ResponseKey = "REST_API_MSG_SCAN_INSTANCE_THROTTLE_LIMIT_EXCEEDED",
                        ResponseMessage = "The Scan Instance is currently unavailable due to an excessive number of requests. Please try again later.",
                        Exception = new ScanFailedException($"Scan request for file {scanRequest.FileId} failed. Throttle rate limit encountered. \nStatusCode: {statusCode} \nResponse string: {responseString} \n{ScanInstanceErrorHelper.FormatScanContext(scanInstanceRequestResult, scanRequest)}")
                    };
                }

            // Same order as the two limit codes above: cache flag, then warning, then Failure.
            case TooManyConnectionsCode:
                // Set cache to avoid forwarding scan requests until too many connections error is reset
                await SetScanInstanceApiKeyLimitCache(scanRequest, cacheHashService, cancellationToken);

                Serilog.Log.Warning("{NameOfMethod}: Scan request for file {FileTemplate} failed. Too many connections. \nStatusCode: {StatusCode} \nResponse string: {ResponseString}", nameof(InitiateScanCommandHandler), fileTemplateLog.DataObjects, statusCode, responseString);
                return new InitiateScanCommandResponse
                {
                    Result = InitiateScanCommandResponse.ResultType.Failure,
                    ResponseKey = "REST_API_MSG_SCAN_INSTANCE_TOO_MANY_CONNECTIONS",
                    ResponseMessage = "The Scan Instance has too many connections for the current API Key.",
                    Exception = new ScanFailedException("Scan request for file " + scanRequest.Filename + " failed. Too many connections. \n" + ScanInstanceErrorHelper.FormatScanContext(scanInstanceRequestResult, scanRequest))
                };

            // Unlisted codes, including a null Code, land here with a generic key and get no cache
            // flag and no log entry.
            default:
                return new InitiateScanCommandResponse
                {
                    Result = InitiateScanCommandResponse.ResultType.Failure,
                    ResponseKey = "REST_API_MSG_FAILED_TO_INITIATE_SCAN",
                    ResponseMessage = "Failed to initiate the scan.",
                    Exception = new ScanFailedException("Scan request for file " + scanRequest.Filename + " failed. \n" + ScanInstanceErrorHelper.FormatScanContext(scanInstanceRequestResult, scanRequest))
                };
        }
    }

    /// <summary>
    /// Stores true under a key built from ScanId and ScanInstanceId with an absolute 30-minute
    /// expiry, so the hold-off is tied to that scan and instance pair rather than to the file.
    /// </summary>
    private static async System.Threading.Tasks.Task SetScanInstanceApiKeyLimitCache(ScanRequest scanRequest, ICacheHashService cacheHashService, CancellationToken cancellationToken)
    {
        await cacheHashService.Set(ScanInstanceConstants.GetScanInstanceApiKeyLimitCacheKey(scanRequest.ScanId, scanRequest.ScanInstanceId), true, new CacheOptions
        {
            ExpirationType = ExpirationType.Absolute,
            ExpirationTimeSpan = TimeSpan.FromMinutes(30)
        }, cancellationToken);
    }
}
