/*
 * Sends a file to a scan instance as a POST to its "file" endpoint and turns the reply into an
 * InitiateScanCommandResponse. Handle builds the request through CreateRequest, whose helpers add
 * headers in a fixed order (required, then optional, then passwords) before attaching the content,
 * and then sends it inside a timed call. A successful reply is deserialized, and the first
 * Set-Cookie value is saved on the ScanRequest. HTTP errors, unreadable bodies and unexpected
 * exceptions become error or failure responses. Once the try block is entered, the content stream
 * is disposed on every path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;
using Serilog.Events;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning;

public class InitiateScanCommandHandler : IRequestHandler<InitiateScanCommandRequest, InitiateScanCommandResponse>
{
    private readonly IHttpClientFactory restClientFactory;
    private readonly ICacheServiceFactory cacheServiceFactory;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
    /// <summary>
    /// Prefix put in front of the log template that is passed to TimeMeasure.Measure.
    /// </summary>
    private const string InitiateScanLog = "InitiateScanCommandHandler:";

    /// <summary>
    /// Only the tenant provider is null-checked here; the two factories are stored as given.
    /// </summary>
    public InitiateScanCommandHandler(IHttpClientFactory restClientFactory, ICacheServiceFactory cacheServiceFactory, IEventBusTenantProvider eventBusTenantProvider)
    {
        this.restClientFactory = restClientFactory;
        this.cacheServiceFactory = cacheServiceFactory;
        _eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));
    }

    public async Task<InitiateScanCommandResponse> Handle(InitiateScanCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var restClient = restClientFactory.CreateClient(HttpClientName.UploadClient);
        var scanRequest = request.ScanRequest;

        // The tenant id is read from the provider each time a request is handled, not when the
        // handler is built.
        using var requestMessage = CreateRequest(scanRequest, request.ScanRequest.FileId, _eventBusTenantProvider.TenantId);
        try
        {
            // The timeout comes from the scan settings and is set on the client instance before
            // sending.
            restClient.Timeout = request.ScanSettings.ScanTimeout;

            // With no LogDetails, a default template holding only the file name is used. The
            // combined template then reads "InitiateScanCommandHandler:\nfileName {objectName}".
            var templateLog = scanRequest.LogDetails is not null
                ? new TemplateLog($"\n{scanRequest.LogDetails.Template}", scanRequest.LogDetails.DataObjects)
                : new TemplateLog("\nfileName {objectName}", [scanRequest.Filename]);

            try
            {
                // ResponseHeadersRead lets SendAsync finish as soon as the headers arrive, so the
                // timed call does not include reading the body, which happens at ReadAsStringAsync
                // below.
                using var httpResponseMessage = await TimeMeasure.Measure(
                        new TemplateLog($"{InitiateScanLog}{templateLog.Template}", templateLog.DataObjects),
                        () => restClient.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead, cancellationToken),
                        LogEventLevel.Information);
                if (!httpResponseMessage.IsSuccessStatusCode)
                {
                    // Any non-success status is handed to the shared error helper, which also gets
                    // the cache factory and the token.
                    return await ScanInstanceErrorHelper.HandleError(httpResponseMessage, scanRequest, cacheServiceFactory, cancellationToken);
                }

                var initiateScanResult = await httpResponseMessage.Content.ReadAsStringAsync(cancellationToken);
                var scanInstanceRequestResult = ScanInstanceRequestResultConverter.Deserialize(initiateScanResult);

                // A body that cannot be deserialized gives an Error result, not a Failure, and no
                // ScanRequest is returned with it.
                if (scanInstanceRequestResult is null)
                {
                    Serilog.Log.Error("{NameOfMethod}: Scan request for file failed. Deserialization failed. \nResponse string: {ResponseString}",
                        nameof(InitiateScanCommandHandler), initiateScanResult);
                    return new InitiateScanCommandResponse
                    {
                        Result = HandlerResponse.ResultType.Error,
                        ResponseKey = "REST_API_MSG_FAILED_TO_INITIATE_SCAN",
                        ResponseMessage = "Failed to initiate the scan.",
                        Exception = new ScanFailedException(
                            $"{nameof(InitiateScanCommandHandler)}: Scan request for file failed. Deserialization failed. \n{ScanInstanceErrorHelper.FormatScanContext(scanInstanceRequestResult, scanRequest)}")
                    };
                }

                // The cookie travels back to the caller on the ScanRequest. It is the empty string
                // when the server sent none.
                scanRequest.SessionCookie = ExtractSessionCookie(httpResponseMessage);

                return new InitiateScanCommandResponse
                {
                    Result = HandlerResponse.ResultType.Success,
                    InitScanResult = scanInstanceRequestResult,
                    ScanRequest = scanRequest,
                };
            }
            catch (HttpRequestException ex)
            {
                // HttpRequestException is mapped by an extension method rather than by the general
                // catch below.
                return ex.HandleFailedToInitiateScanException(scanRequest);
            }
            catch (Exception ex) when (ex is not OperationCanceledException and not (InternalDisposeException or UnavailableDisposeException))
            {
                // Unexpected exceptions give a Failure that wraps the original exception. The scan
                // context is formatted with a null result because none was parsed.
                return new InitiateScanCommandResponse
                {
                    Result = HandlerResponse.ResultType.Failure,
                    Exception = new ScanFailedException(
                        $"{nameof(InitiateScanCommandHandler)}: Scan request for file failed. \n{ScanInstanceErrorHelper.FormatScanContext(null, scanRequest)}", ex),
                    ScanRequest = scanRequest
                };
            }
        }
        finally
        {
            // The content stream was wrapped into the request body, so it is released only after
            // the send and reading are finished.
            if (scanRequest.ContentData is not null)
            {
                await scanRequest.ContentData.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Only the first Set-Cookie value is kept. With no such header, SingleOrDefault yields a
    /// default pair whose Value is null, and the result is the empty string.
    /// </summary>
    private static string ExtractSessionCookie(HttpResponseMessage httpResponseMessage)
    {
        var setCookieHeaders = httpResponseMessage.Headers.SingleOrDefault(header => header.Key == "Set-Cookie").Value;
        string? cookieHeader = setCookieHeaders?.FirstOrDefault();
        return cookieHeader.IsNullOrWhiteSpace() ? string.Empty : cookieHeader!;
    }

    /// <summary>
    /// Joins ScanUrl and "file" with a single separating slash. The body is left null when
    /// ScanRequest has no ContentData.
    /// </summary>
    private static UploadRestRequest CreateRequest(ScanRequest scanRequest, string fileId, string tenantId)
    {
        var url = Flurl.Url.Combine(scanRequest.ScanUrl, "file");

        var requestMessage = new UploadRestRequest(HttpMethod.Post, url)
        {
            FileId = fileId,
            TenantId = tenantId
        };

        AddRequiredHeaders(requestMessage, scanRequest);
        AddOptionalHeaders(requestMessage, scanRequest);
        AddPasswordHeaders(requestMessage, scanRequest);

        requestMessage.Content = scanRequest.ContentData?.ToHttpContent();

        return requestMessage;
    }

    /// <summary>
    /// These six headers are always added; engine_stat is fixed at "1".
    /// </summary>
    private static void AddRequiredHeaders(RestRequest requestMessage, ScanRequest scanRequest)
    {
        requestMessage.AddHeader("apikey", scanRequest.ApiKey);
        requestMessage.AddHeader("user_agent", scanRequest.UserAgent);
        requestMessage.AddHeader("engine_stat", "1");
        requestMessage.AddHeader("storage_id", scanRequest.StorageId);
        requestMessage.AddHeader("storage_name", scanRequest.StorageName);
        requestMessage.AddHeader("storage_origin", scanRequest.StorageOrigin);
    }

    private static void AddOptionalHeaders(RestRequest requestMessage, ScanRequest scanRequest)
    {
        // privateprocessing is sent only for cloud instances.
        if (scanRequest.IsCloudInstance)
        {
            requestMessage.AddHeader("privateprocessing", "1");
        }

        // The sandbox header needs both a cloud instance and a "sandbox" workflow rule; for a
        // non-cloud instance the "sandbox" rule is simply dropped.
        if (RequestRequiresCloudSandboxResult(scanRequest))
        {
            requestMessage.AddHeader("sandbox", "windows10");
        }

        AddWorkflowRulesHeader(requestMessage, scanRequest);

        AddFilenameHeader(requestMessage, scanRequest);
    }

    private static bool RequestRequiresCloudSandboxResult(ScanRequest scanRequest) =>
        scanRequest.IsCloudInstance && scanRequest.WorkflowRules.Contains("sandbox");

    /// <summary>
    /// With no rules, no header is added. A single rule is sent as it is unless that rule is
    /// "sandbox". With several rules, "sandbox" is removed and the rest are joined by commas:
    /// ["sandbox","a","b"] gives "a,b". Except also drops duplicates, so ["a","a"] gives "a".
    /// </summary>
    private static void AddWorkflowRulesHeader(RestRequest requestMessage, ScanRequest scanRequest)
    {
        var count = scanRequest.WorkflowRules.Count;

        if (count > 0)
        {
            if (IsSandboxOnlyRule(scanRequest.WorkflowRules))
            {
                return;
            }

            var ruleValue = count == 1
                ? scanRequest.WorkflowRules[0]
                : string.Join(',', scanRequest.WorkflowRules.Except(["sandbox"]));

            requestMessage.AddHeader("rule", ruleValue);
        }
    }

    private static bool IsSandboxOnlyRule(IList<string> workflowRules) => workflowRules.Count == 1 && workflowRules[0] == "sandbox";

    /// <summary>
    /// A null or blank file name adds no header; otherwise the name is URL-encoded before it is
    /// used as a header value.
    /// </summary>
    private static void AddFilenameHeader(RestRequest requestMessage, ScanRequest scanRequest)
    {
        if (!scanRequest.Filename.IsNullOrWhiteSpace())
        {
            requestMessage.AddHeader("filename", UriUtils.EncodeUrl(scanRequest.Filename!));
        }
    }

    /// <summary>
    /// One password goes in "archivepwd". Two or more go in numbered headers, and no unnumbered one
    /// is added.
    /// </summary>
    private static void AddPasswordHeaders(RestRequest requestMessage, ScanRequest scanRequest)
    {
        var count = scanRequest.Passwords?.Count() ?? 0;

        if (count == 0)
        {
            return;
        }

        if (count == 1)
        {
            requestMessage.AddHeader("archivepwd", UriUtils.EncodeUrl(scanRequest.Passwords!.ElementAt(0)));
        }
        else
        {
            AddMultiplePasswordHeaders(requestMessage, scanRequest.Passwords!);
        }
    }

    /// <summary>
    /// Numbering starts at 1 and follows the enumeration order: three passwords give archivepwd1,
    /// archivepwd2 and archivepwd3.
    /// </summary>
    private static void AddMultiplePasswordHeaders(RestRequest requestMessage, IEnumerable<string> passwords)
    {
        int passwordIndex = 1;
        foreach (var password in passwords)
        {
            requestMessage.AddHeader($"archivepwd{passwordIndex}", UriUtils.EncodeUrl(password));
            passwordIndex++;
        }
    }
}
