/*
 * Turns a failed scan-initiation HTTP response into an InitiateScanCommandResponse. HandleError
 * reads the body, tries to deserialize it, and branches on deserialization success and the status
 * code. BadRequest and TooManyRequests from MdCloud instances go to MdCloudErrorHelper. Every
 * other case logs and builds a failure response whose exception message ends with
 * FormatScanContext, which masks the API key.
 */
using System.Net;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdcs.scanning;

public static class ScanInstanceErrorHelper
{
    /// <summary>
    /// Prefix for exception messages, built from the handler name; the rate-limit messages do not
    /// use it.
    /// </summary>
    private const string InitiateScanLog = $"{nameof(InitiateScanCommandHandler)}:";
    public static async Task<InitiateScanCommandResponse> HandleError(HttpResponseMessage responseMessage,
        ScanRequest scanRequest, ICacheServiceFactory cacheServiceFactory, CancellationToken cancellationToken)
    {
        // Only DataObjects of this template reaches the logs, from the scan request's own log
        // details when present, otherwise from the file name.
        var fileTemplateLog = scanRequest.LogDetails != null
            ? new TemplateLog(
                $"\n{scanRequest.LogDetails.Template}" ,
                scanRequest.LogDetails.DataObjects)
            : new TemplateLog("\nfileName {objectName}", scanRequest.Filename);
        
        var responseString = await responseMessage.Content.ReadAsStringAsync(cancellationToken);
        // Created before branching, but only the MdCloud branches pass it on.
        var cacheHashService = cacheServiceFactory.CreateHashService();
        var scanInstanceResult = ScanInstanceRequestResultConverter.Deserialize(responseString);

        // A body that cannot be deserialized returns Failed rather than FailedButContinue;
        // FormatScanContext then prints "N/A" for message and code.
        if (scanInstanceResult == null)
        {
            Log.Error(
                "{NameOfMethod}: Scan request for file {FileTemplate} failed. \nStatusCode: {StatusCode} \nResponse string: {ResponseString}",
                nameof(InitiateScanCommandHandler),
                fileTemplateLog.DataObjects,
                responseMessage.StatusCode,
                responseString);
            
            //return error when bad gateway
            if (responseMessage.StatusCode == HttpStatusCode.BadGateway)
            {
                // Bad Gateway gets its own exception text so it can be told apart from a plain
                // deserialization failure.
                return new InitiateScanCommandResponse
                {
                    Result = HandlerResponse.ResultType.Failed,
                    ResponseKey = "REST_API_MSG_FAILED_TO_INITIATE_SCAN",
                    ResponseMessage = "Failed to initiate the scan.",
                    Exception = new ScanFailedException($"{InitiateScanLog} Scan request for file {scanRequest.Filename} failed. Bad Gateway. " +
                                   $"\n{FormatScanContext(scanInstanceResult, scanRequest)}")
                };
            }

            return new InitiateScanCommandResponse
            {
                Result = HandlerResponse.ResultType.Failed,
                ResponseKey = "REST_API_MSG_FAILED_TO_INITIATE_SCAN",
                ResponseMessage = "Failed to initiate the scan.",
                Exception = new ScanFailedException($"{InitiateScanLog} Scan request for file {scanRequest.Filename} failed. Deserialization failed. " +
                    $"\n{FormatScanContext(scanInstanceResult, scanRequest)}")
            };
        }

        // Reached only with a deserialized result.
        if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
        {
            if (scanRequest.ScanInstanceType == ScanInstanceTypeDto.MdCloud)
            {
                // MdCloud instances delegate both the response building and any cache work to
                // MdCloudErrorHelper.
                return await MdCloudErrorHelper.HandleFailedToInitiateScanMdCloudException(
                    responseMessage.StatusCode, responseString,cacheHashService, scanInstanceResult, scanRequest, cancellationToken);
            }

            Log.Error(
                "{NameOfMethod}: Scan request for file {FileTemplate} failed. Bad request. \nStatusCode: {StatusCode} \nResponse string: {ResponseString}",
                nameof(InitiateScanCommandHandler),
                fileTemplateLog.DataObjects,
                responseMessage.StatusCode, responseString);
            // Other scan instance types treat a bad request as FailedButContinue.
            return new InitiateScanCommandResponse
            {
                Result = HandlerResponse.ResultType.FailedButContinue,
                ResponseKey = "REST_API_MSG_FAILED_TO_INITIATE_SCAN",
                ResponseMessage = "Failed to initiate the scan.",
                Exception =
                    new ScanFailedException($"{InitiateScanLog} Scan request for file {scanRequest.FileId} failed. Bad request. " +
                                            $"\n{FormatScanContext(scanInstanceResult, scanRequest)}")
            };
        }
        
        // Rate limiting is logged as a warning, and the exception text includes the status code
        // and raw response.
        if (responseMessage.StatusCode == HttpStatusCode.TooManyRequests)
        {
            if (scanRequest.ScanInstanceType == ScanInstanceTypeDto.MdCloud)
            {
                return await MdCloudErrorHelper.HandleFailedToInitiateScanMdCloudException(
                    responseMessage.StatusCode, responseString,cacheHashService, scanInstanceResult, scanRequest, cancellationToken);
            }

            Log.Warning(
                "{NameOfMethod}: Scan request for file {FileTemplate} failed. Rate limit encountered. \nStatusCode: {StatusCode} \nResponse string: {ResponseString}",
                nameof(InitiateScanCommandHandler),
                fileTemplateLog.DataObjects,
                responseMessage.StatusCode, responseString);
            return new InitiateScanCommandResponse
            {
                Result = HandlerResponse.ResultType.FailedButContinue,
                ResponseKey = "REST_API_MSG_SCAN_INSTANCE_THROTTLE_LIMIT_EXCEEDED",
                ResponseMessage = "The Scan Instance is currently unavailable due to an excessive number of requests. Please try again later.",
                Exception =
                    new ScanFailedException($"Scan request for file {scanRequest.FileId} failed. Rate limit encountered. " +
                                            $"\nStatusCode: {responseMessage.StatusCode} \nResponse string: {responseString} \n" +
                                            $"{FormatScanContext(scanInstanceResult, scanRequest)}")
            };
        }

        // Service Unavailable is never routed to MdCloudErrorHelper, even for MdCloud instances,
        // and it is reported with the same throttle key and message as 429.
        if (responseMessage.StatusCode == HttpStatusCode.ServiceUnavailable)
        {
            Log.Warning(
                "{NameOfMethod}: Scan request for file {FileTemplate} failed. Rate limit encountered. \nStatusCode: {StatusCode} \nResponse string: {ResponseString}",
                nameof(InitiateScanCommandHandler),
                fileTemplateLog.DataObjects,
                responseMessage.StatusCode, responseString);
            return new InitiateScanCommandResponse
            {
                Result = HandlerResponse.ResultType.FailedButContinue,
                ResponseKey = "REST_API_MSG_SCAN_INSTANCE_THROTTLE_LIMIT_EXCEEDED",
                ResponseMessage = "The Scan Instance is currently unavailable due to an excessive number of requests. Please try again later.",
                Exception =
                    new ScanFailedException($"Scan request for file {scanRequest.FileId} failed. Rate limit encountered. " +
                                            $"\nStatusCode: {responseMessage.StatusCode} \nResponse string: {responseString} \n" +
                                            $"{FormatScanContext(scanInstanceResult, scanRequest)}")
            };
        }
        
        // Any other status, e.g. 500 or 401, ends here as FailedButContinue with the status named
        // in the exception text.
        return new InitiateScanCommandResponse
        {
            Result = HandlerResponse.ResultType.FailedButContinue,
            Exception = new ScanFailedException($"{InitiateScanLog} Scan request for file {scanRequest.FileId} failed. " +
                                                $"Unexpected status code: {responseMessage.StatusCode}. " +
                                                $"\nResponse string: {responseString} " +
                                                $"\n{FormatScanContext(scanInstanceResult, scanRequest)}"),
            ResponseKey = "REST_API_MSG_FAILED_TO_INITIATE_SCAN",
            ResponseMessage = "Failed to initiate the scan."
        };
    }

    /// <summary>
    /// Masks an API key to show only the last 4 characters with asterisks for the rest.
    /// Example: "abc123def456" -> "********f456"
    /// </summary>
    internal static string MaskApiKey(string? apiKey)
    {
        // A null or empty key gives a fixed four-asterisk mask, so its length is not revealed.
        if (string.IsNullOrEmpty(apiKey))
            return "****";

        // Keys of four characters or fewer are fully hidden, since showing the last four would
        // expose the whole key.
        if (apiKey.Length <= 4)
            return "****";

        // Example: a 12-character key gives 8 asterisks followed by its last 4 characters.
        var maskedPart = new string('*', apiKey.Length - 4);
        var lastFourChars = apiKey[^4..];
        return maskedPart + lastFourChars;
    }

    /// <summary>
    /// Formats scan instance context for logging, excluding the file name.
    /// </summary>
    public static string FormatScanContext(ScanInstanceRequestResult? result, ScanRequest scanRequest)
    {
        // Null values print as "N/A" and the API key is always masked, so this text can go into
        // exception messages.
        return $"ScanInstanceUrl: {scanRequest.ScanUrl}\n" +
               $"ScanInstanceId: {scanRequest.ScanInstanceId ?? "N/A"}\n" +
               $"ScanInstanceMessage: {result?.Error ?? "N/A"}\n" +
               $"ApiKey: {MaskApiKey(scanRequest.ApiKey)}\n" +
               $"Code: {result?.Code ?? "N/A"}";
    }
}
