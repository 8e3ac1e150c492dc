/*
 * Turns an HTTP failure while fetching scan results into an error response instead of a thrown
 * exception.
 */
using System;
using System.Net.Http;
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning.service
{
    public static class HttpRequestExceptionExtensions
    {
        public static GetScanResultsQueryResponse HandleGetScanResultsQueryResponse(this HttpRequestException ex, ScanRequest scanRequest)
        {
            var message = "An error has occurred \n" + ScanInstanceErrorHelper.FormatScanContext(null, scanRequest);
            // Known network errors become FailedToRetrieveScanResultsException and anything else
            // becomes ScanFailedException; both wrap the original exception and share the message
            // built from the scan request.
            Exception exception = !ex.IsKnownNetworkError()
                ? new ScanFailedException(message, ex)
                : new FailedToRetrieveScanResultsException(message, ex);

            return new GetScanResultsQueryResponse { Result = HandlerResponse.ResultType.Error, Exception = exception };
        }
    }
}
