/*
 * Asks a scan instance to cancel one scan by POSTing to ScanUrl/file/{DataId}/cancel, and skips
 * MdCloud instances entirely. The request carries the data ID, the original ScanRequest and the
 * instance type. The ScanRequest supplies the base URL, API key, session cookie and log details.
 * Once the request is under way, failures are never thrown to the caller. An error reported in the
 * response body, or any exception from sending or parsing, is logged as a warning with the scan's
 * log template appended.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Flurl;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdcs.scanning;

public class CancelScanNotificationHandler(IHttpClientFactory restClientFactory) : INotificationHandler<CancelScanNotificationRequest>
{
    public async Task Handle(CancelScanNotificationRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // MdCloud instances return here, before any client or request is built, so no cancel call
        // is made for them.
        if (request.ScanInstanceType == ScanInstanceTypeDto.MdCloud)
        {
            return;
        }

        var scanRequest = request.ScanRequest;

        // The template starts with a newline so it prints under the warning's first line; without
        // LogDetails only the file name is logged, as objectName.
        var logInfo = scanRequest.LogDetails is not null
            ? new TemplateLog("\n" + scanRequest.LogDetails.Template, scanRequest.LogDetails.DataObjects)
            : new TemplateLog("\nobjectName {objectName}", scanRequest.Filename);

        var urlCancelScan = Url.Combine(scanRequest.ScanUrl, ScanInstanceConstants.FileApiEndpoint, request.DataId, "cancel");
        var restClient = restClientFactory.CreateClient(HttpClientName.BasicClient);
        var httpRequestMessage = new RestRequest(HttpMethod.Post, urlCancelScan);
        // The cancel call reuses the API key and session cookie of the original scan.
        httpRequestMessage.AddHeader(ScanInstanceConstants.ApiKeyHeader, scanRequest.ApiKey);
        httpRequestMessage.AddCookie(scanRequest.SessionCookie);
        try
        {
            using var responseMessage = await restClient.SendAsync(httpRequestMessage, cancellationToken);
            var stringContent = await responseMessage.Content.ReadAsStringAsync(cancellationToken);
            var scanResult = ScanInstanceRequestResultConverter.Deserialize(stringContent);
            // The HTTP status is not checked; Deserialize returns null for a body that isn't a
            // JSON object, so only a parsed result that flags an error with non-blank text is
            // logged.
            if (scanResult is { HasError: true } && !string.IsNullOrWhiteSpace(scanResult.Error))
            {
                // The error text goes first in the argument array so it fills {scanResultError},
                // followed by the template's own values in their order.
                Log.Warning("CancelScanNotificationHandler: Cancellation failed on MD Core/Cloud because of the following reason: {scanResultError}\n" + logInfo.Template,
                    new object[] { scanResult.Error }.Concat(logInfo.DataObjects).ToArray());
            }
        }
        catch (Exception ex)
        {
            // Any exception inside the try lands here, including cancellation of the token
            // mid-request, and the handler then completes normally.
            var cancelMessage = $"{nameof(CancelScanNotificationHandler)}: CancelScan Failed\n{logInfo.Template}";
            Log.Warning(ex, cancelMessage, logInfo.DataObjects);
        }
    }
}

/// <summary>
/// All three members are required, so a notification cannot be created without a data ID, the scan
/// request and the instance type.
/// </summary>
public sealed class CancelScanNotificationRequest : INotification
{
    public required string DataId { get; init; }
    public required ScanRequest ScanRequest { get; init; }
    public required ScanInstanceTypeDto ScanInstanceType { get; init; }
}
