/*
 * Uploads a file stream to a scanning server's REST "file" endpoint, then polls the server until
 * the scan result is complete. InitiateScan posts the content and returns an InitScanResult
 * holding a data_id and an optional RestIp. GetScanResult builds the result URL from those,
 * downloads once, and hands off to WaitForFinalResults, which keeps polling until the result is
 * complete or ScanTimeout passes; on timeout it cancels the scan on the server. A session cookie
 * from the upload response is stored on the ScanRequest and sent again on each poll and cancel
 * request, and the client's cookies for that URL are cleared after every request. Every log line
 * and exception message ends with the per-object template built in the constructor.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdcs.scanning
{
    /// <summary>
    /// One instance serves a single ScanRequest and writes to that request's SessionCookie, so
    /// InitiateScan has to run before GetScanResult to supply the cookie and the data_id.
    /// </summary>
    internal sealed class CoreScan : IScan
    {
        /// <summary>
        /// These prefixes start both the timing templates and the exception messages, so each log
        /// or error can be traced to the step that produced it.
        /// </summary>
        private const string InitiateScanLog = "Scanner:InitiateScan";
        private const string GetResponseLog = "Scanner:GetResponseAsync";
        private const string ScannerGetScanResult = "Scanner:GetScanResult";

        /// <summary>
        /// This template is appended to every log template and exception message; its leading
        /// newline puts the object details on their own line.
        /// </summary>
        private readonly TemplateLog _objectTemplateLog;
        private readonly IRestClientFactory _restClientFactory;
        private readonly ScanRequest _scanRequest;
        private readonly ScanSettings _scanSettings;
        private readonly ProgressHandler _progressHandler;

        internal CoreScan(
            IRestClientFactory restClientFactory,
            ScanRequest scanRequest,
            ScanSettings scanSettings,
            ProgressHandler progressHandler)
        {
            _restClientFactory = restClientFactory ?? throw new ArgumentNullException(nameof(restClientFactory));
            _scanRequest = scanRequest ?? throw new ArgumentNullException(nameof(scanRequest));
            _scanSettings = scanSettings ?? throw new ArgumentNullException(nameof(scanSettings));
            _progressHandler = progressHandler ?? throw new ArgumentNullException(nameof(progressHandler));

            // When LogDetails is present, its template and data objects are used as given.
            // Otherwise a one-placeholder template is built, with objectName filled from Filename.
            _objectTemplateLog = scanRequest.LogDetails != null
                ? new TemplateLog("\n" + scanRequest.LogDetails.Template, scanRequest.LogDetails.DataObjects)
                : new TemplateLog("\nobjectName {objectName}", new object[] { scanRequest.Filename });
        }

        /// <summary>
        /// Posts the content and checks the response in a fixed order: null content, blank body,
        /// "no available rule" text, non-success status, error field, then blank data_id. The
        /// rule-text check runs before the status check, so a missing rule raises
        /// MetaDefenderCoreRuleException even when the status code is an error.
        /// </summary>
        public async Task<InitScanResult> InitiateScan(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var restClient = _restClientFactory.GetHttpClient(EnvironmentVariable.MdCoreCertificateValidationType);
            var requestMessage = CreateRequest();
            // The linked source cancels the upload when the caller cancels or when ScanTimeout
            // elapses, whichever comes first. The body reads below use the caller's token, so
            // ScanTimeout bounds only SendAsync.
            using var uploadTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            uploadTimeout.CancelAfter(_scanSettings.ScanTimeout);

            try
            {
                // The disposable timer covers the send and all later parsing, and it is tagged
                // with the InitiateScan prefix plus the object template.
                using (TimeMeasure.Start(new TemplateLog(InitiateScanLog + _objectTemplateLog.Template, _objectTemplateLog.DataObjects)))
                using (var responseMessage = await restClient.SendAsync(requestMessage, HttpCompletionOption.ResponseContentRead, _progressHandler, uploadTimeout.Token)
                    .ConfigureAwait(false))
                {
                    if (responseMessage.Content == null)
                    {
                        throw new FailedToInitiateScanException(
                                $"{InitiateScanLog} Failed - No response {_objectTemplateLog.GetRenderedMessage()}");
                    }

                    // The cookie is captured before any validation, so it is stored on the request
                    // even if a later check throws.
                    ExtractSessionCookie(responseMessage);

                    string responseString;
                    using (TimeMeasure.Start(new TemplateLog(GetResponseLog + _objectTemplateLog.Template, _objectTemplateLog.DataObjects)))
                    {
                        responseString = await responseMessage.Content.ReadAsStringAsync(cancellationToken)
                                            .ConfigureAwait(false);

                        if (string.IsNullOrWhiteSpace(responseString))
                        {
                            throw new FailedToInitiateScanException(
                                $"{GetResponseLog} Failed - No response content {_objectTemplateLog.GetRenderedMessage()}");
                        }

                        // This is a case-insensitive substring match on the raw body, so it fires
                        // whether the body is JSON or plain text.
                        if (responseString.Contains("no available rule", StringComparison.InvariantCultureIgnoreCase))
                        {
                            throw new MetaDefenderCoreRuleException("MetaDefender Core Rule " + _scanRequest.WorkflowRule + " is not available");
                        }

                        if (!responseMessage.IsSuccessStatusCode)
                        {
                            throw new FailedToInitiateScanException(
                                $"{GetResponseLog} Failed - Request StatusCode: {responseMessage.StatusCode}\nResponseString: {responseString}{_objectTemplateLog.GetRenderedMessage()}");
                        }

                        // Newtonsoft.Json maps the body onto InitScanResult, which exposes
                        // HasError, Error and DataId for the checks below.
                        var initScanResult = JsonConvert.DeserializeObject<InitScanResult>(responseString);

                        if (initScanResult != null && initScanResult.HasError)
                        {
                            throw new FailedToInitiateScanException(
                                $"{GetResponseLog} Failed - Error: {initScanResult.Error} {_objectTemplateLog.GetRenderedMessage()}");
                        }

                        if (initScanResult?.DataId.IsNullOrWhiteSpace() ?? false)
                        {
                            throw new FailedToInitiateScanException(
                                $"{GetResponseLog} Failed - No data_id {_objectTemplateLog.GetRenderedMessage()}");
                        }

                        // The body is read again and passed to ExtractInitScanResultOrThrow, which
                        // runs the same checks on it and returns the parsed result.
                        using (TimeMeasure.Start(new TemplateLog(GetResponseLog + _objectTemplateLog.Template, _objectTemplateLog.DataObjects)))
                        {
                            responseString = await responseMessage.Content.ReadAsStringAsync(cancellationToken)
                                                .ConfigureAwait(false);
                        }

                        return ExtractInitScanResultOrThrow(responseString, responseMessage);
                    }
                }
            }
            catch (Exception exception)
            {
                // WebException is logged with its page content and then wrapped. The module's own
                // exceptions and cancellations are rethrown unchanged, so callers can tell them
                // apart. Anything else is logged and wrapped, with the original kept as the inner
                // exception.
                switch (exception)
                {
                    case WebException webException:
                        await LogWebException(webException).ConfigureAwait(false);
                        throw new FailedToInitiateScanException($"{InitiateScanLog} Failed - WebException: {webException.Message}{_objectTemplateLog.GetRenderedMessage()}", webException);

                    case MetaDefenderCoreRuleException _:
                    case FailedToInitiateScanException _:
                    case OperationCanceledException _:
                        throw;

                    default:
                        var exceptionMessage = $"{InitiateScanLog} Failed{_objectTemplateLog.GetRenderedMessage()}";
                        Log.Error(exception, $"GetEnginesFromMetaDefenderCore: An error has occurred \n" + _objectTemplateLog.Template, _objectTemplateLog.DataObjects);
                        throw new FailedToInitiateScanException(exceptionMessage, exception);
                }
            }
            finally
            {
                // This runs on every exit path and clears whatever cookies the client holds for
                // the upload URI.
                if(requestMessage.RequestUri != null)
                {
                    restClient.ClearCookies(requestMessage.RequestUri);
                }
            }
        }

        /// <summary>
        /// Reads and logs the body of a failed web response. It does nothing when the exception has
        /// no Response or no response stream.
        /// </summary>
        private async Task LogWebException(WebException webException)
        {
            var response = webException.Response;
            var responseStm = response?.GetResponseStream();
            if (responseStm != null)
            {
                using (var reader = new StreamReader(responseStm))
                {
                    var pageContent = await reader.ReadToEndAsync().ConfigureAwait(false);
                    Log.Error(webException,
                        InitiateScanLog + $" Failed -  WebException PageContent: {pageContent}" + _objectTemplateLog.Template, _objectTemplateLog.DataObjects);
                }
            }
        }

        /// <summary>
        /// Checks in order: blank body, rule text, status code, error field, blank data_id. Each
        /// failure throws with a short message; when every check passes, the deserialized result is
        /// returned.
        /// </summary>
        private InitScanResult ExtractInitScanResultOrThrow(string responseString, HttpResponseMessage responseMessage)
        {
            if (string.IsNullOrWhiteSpace(responseString)) throw new FailedToInitiateScanException("No response content");

            if (responseString.Contains("no available rule", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new MetaDefenderCoreRuleException("MetaDefender Core Rule " + _scanRequest.WorkflowRule + " is not available");
            }

            if (!responseMessage.IsSuccessStatusCode)
            {
                throw new FailedToInitiateScanException($"Request failed.\nStatusCode: {responseMessage.StatusCode}\n{responseString}");
            }

            var initScanResult = JsonConvert.DeserializeObject<InitScanResult>(responseString);

            if (initScanResult != null && initScanResult.HasError) throw new FailedToInitiateScanException("Error: " + initScanResult.Error);
            if (initScanResult?.DataId.IsNullOrWhiteSpace() ?? false) throw new FailedToInitiateScanException("No data_id");

            return initScanResult;
        }

        /// <summary>
        /// HttpResponseHeaders groups values by header name, so SingleOrDefault sees at most one
        /// Set-Cookie entry and only its first value is taken. If the header is missing, the
        /// default pair has a null Value and nothing is stored. A blank value also leaves any
        /// earlier SessionCookie in place.
        /// </summary>
        private void ExtractSessionCookie(HttpResponseMessage httpResponseMessage)
        {
            var sessionCookie =
                httpResponseMessage?.Headers.SingleOrDefault(header => header.Key == "Set-Cookie").Value?.FirstOrDefault();

            if (sessionCookie != null && !sessionCookie.IsNullOrWhiteSpace()) _scanRequest.SessionCookie = sessionCookie;
        }

        /// <summary>
        /// Builds a POST to ScanUrl plus "file". Optional headers are added only when their values
        /// are non-blank, and the filename is URL-encoded. The body streams from the request's
        /// Content with an explicit length and an octet-stream type.
        /// </summary>
        private RestRequest CreateRequest()
        {
            var scanUrl = _scanRequest.ScanUrl.CombineAsUri("file");
            var requestMessage = new RestRequest(HttpMethod.Post, scanUrl);

            if (!_scanRequest.ApiKey.IsNullOrWhiteSpace()) requestMessage.Headers.Add("apikey", _scanRequest.ApiKey);

            if (!_scanRequest.UserAgent.IsNullOrWhiteSpace()) requestMessage.Headers.Add("user_agent", _scanRequest.UserAgent);

            if (!_scanRequest.WorkflowRule.IsNullOrWhiteSpace()) requestMessage.Headers.Add("rule", _scanRequest.WorkflowRule);

            if (!_scanRequest.Filename.IsNullOrWhiteSpace()) requestMessage.Headers.Add("filename", UriUtils.EncodeUrl(_scanRequest.Filename));

            requestMessage.Content = new StreamContent(_scanRequest.Content);
            requestMessage.Content.Headers.ContentLength = _scanRequest.ContentLength;
            requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            return requestMessage;
        }

        /// <summary>
        /// When RestIp is empty, the URL is ScanUrl/file/{dataId}. Otherwise UriUtils.Build
        /// assembles it from ScanUrl's scheme, RestIp, "file" and the data id, which sends polling
        /// to the address the server returned.
        /// </summary>
        public async Task<CoreScanResultRest> GetScanResult(InitScanResult initScanResult,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var url = string.IsNullOrEmpty(initScanResult.RestIp)
                    ? _scanRequest.ScanUrl.Combine("file", initScanResult.DataId)
                    : UriUtils.Build(new Uri(_scanRequest.ScanUrl).Scheme, initScanResult.RestIp, "file", initScanResult.DataId);

            var getScanResultLog = ScannerGetScanResult + " - Url {url}" + _objectTemplateLog.Template;
            // The timer spans the first download and the whole polling loop. The URL is placed
            // first in the data array so it fills the {url} placeholder ahead of the object
            // template's arguments.
            using var timer = TimeMeasure.Start(new TemplateLog(getScanResultLog, new[] { url }
                                                                        .Concat<object>(_objectTemplateLog.DataObjects)
                                                                        .ToArray()));

            var result = await DownloadAndParseResult(url, cancellationToken).ConfigureAwait(false);
            return await WaitForFinalResults(result, url, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns once scan progress is 100, the workflow result is not "processing"
        /// (case-insensitive), and the workflow percentage is either never reported or 100. For
        /// example, scan at 100 with ProcessInfo at 80 and "processing" keeps polling.
        /// </summary>
        private async Task<CoreScanResultRest> WaitForFinalResults(CoreScanResultRest result, string url, CancellationToken cancellationToken)
        {
            // The deadline is checked only after each poll, so the first result is always
            // evaluated. The total wait can exceed ScanTimeout by one pause plus one request.
            var timeout = DateTime.UtcNow.Add(_scanSettings.ScanTimeout);
            var lastPercentage = 0;
            // This value is declared outside the loop, so once a response reports, say, 80, a
            // later response without ProcessInfo still blocks completion until another response
            // reports 100.
            int? workflowPercentage = null;
            do
            {
                var workflowProcessing = false;
                // A response without ScanResults counts as 0 percent.
                var percentage = result.ScanResults?.ProgressPercentage ?? 0;
                if (result.ProcessInfo != null)
                {
                    workflowPercentage = Convert.ToInt32(result.ProcessInfo.ProgressPercentage);
                    workflowProcessing = string.Equals("processing", result.ProcessInfo.Result, StringComparison.OrdinalIgnoreCase);
                }

                // Progress is reported only when it rises. For example, readings of 30, 30, 20 and
                // 50 trigger reports of 30 and 50 only.
                if (percentage > lastPercentage)
                {
                    _progressHandler.TriggerScanningProgress(percentage);
                    lastPercentage = percentage;
                }

                if (percentage == 100 &&
                    !workflowProcessing &&
                    !(workflowPercentage.HasValue && workflowPercentage != 100))
                {
                    if (_scanSettings.DebugScanResultJson)
                    {
                        Log.Information("Scanner:GetScanResult - JSON output: {coreScanResult}\n" + _objectTemplateLog.Template, new[] { result }.Concat<object>(_objectTemplateLog.DataObjects).ToArray());
                    }

                    return result;
                }

                // A cancellation during the pause throws out of the loop from Task.Delay, without
                // reaching the timeout path below.
                await Task.Delay(_scanSettings.ScanProgressPauseMs, cancellationToken).ConfigureAwait(false);
                result = await DownloadAndParseResult(url, cancellationToken).ConfigureAwait(false);
            } while (DateTime.UtcNow < timeout);

            if (_scanSettings.DebugScanResultJson)
            {
                Log.Warning("Scanner:GetScanResult - JSON (timeout waiting to completion): {coreScanResult}\n" + _objectTemplateLog.Template, new[] { result }.Concat<object>(_objectTemplateLog.DataObjects).ToArray());
            }

            // On timeout, the scan is cancelled on the server using the data id from the last
            // parsed result. The TimeoutException then carries the last reported percentage.
            await CancelScan(result.DataId, cancellationToken).ConfigureAwait(false);
            throw new TimeoutException($"{ScannerGetScanResult} - Timeout while waiting for Metadefender Core to finish scanning ({lastPercentage}% complete){_objectTemplateLog.GetRenderedMessage()}");
        }

        /// <summary>
        /// Sends a GET with the API key and the stored session cookie, then returns the
        /// deserialized result with that cookie copied onto it. Any failure first cancels the scan
        /// on the server. A cancellation is rethrown as is; any other failure is logged and
        /// replaced by FailedToRetrieveScanResultsException, which carries only the message.
        /// </summary>
        private async Task<CoreScanResultRest> DownloadAndParseResult(string url, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var restClient = _restClientFactory.GetHttpClient(EnvironmentVariable.MdCoreCertificateValidationType);
            using var requestMessage = new RestRequest(HttpMethod.Get, url);

            if (!_scanRequest.ApiKey.IsNullOrWhiteSpace())
            {
                requestMessage.Headers.Add("apikey", _scanRequest.ApiKey);
            }

            restClient.SetCookies(url, _scanRequest.SessionCookie);

            try
            {
                using var responseMessage =
                        await restClient.SendAsync(requestMessage, HttpCompletionOption.ResponseContentRead, null, cancellationToken)
                        .ConfigureAwait(false);

                var resultString = await responseMessage.Content.ReadAsStringAsync(cancellationToken)
                        .ConfigureAwait(false);

                var result = JsonConvert.DeserializeObject<CoreScanResultRest>(resultString);

                if (!_scanRequest.SessionCookie.IsNullOrWhiteSpace() && result != null)
                    result.SessionCookie = _scanRequest.SessionCookie;

                return result;
            }
            catch (Exception exception)
            {
                // The data id is recovered from the URL because only the URL reaches this method.
                var dataId = GetDataIdFromUrl(url);
                if (exception is OperationCanceledException)
                {
                    Log.Information(ScannerGetScanResult + " - Scan cancelled - DataId: {objectDataId}\n" + _objectTemplateLog.Template, new[] { dataId }.Concat<object>(_objectTemplateLog.DataObjects).ToArray());

                    //NOTE: Not passing through cancellationToken here, as calling CancelScan with a cancelled token will guarantee it to fail.
                    await CancelScan(dataId).ConfigureAwait(false);
                    throw;
                }

                // Here the caller's token is passed on, so an already-cancelled token makes
                // CancelScan throw before it sends anything.
                await CancelScan(dataId, cancellationToken).ConfigureAwait(false);

                Log.Error(exception, "Scanner:GetScanResult - Failed to retrieve scan results from URL: {metaDefenderCoreUrl}\n" + _objectTemplateLog.Template, new[] { url }.Concat<object>(_objectTemplateLog.DataObjects).ToArray());
                throw new FailedToRetrieveScanResultsException(exception.Message);
            }
            finally
            {
                // Clearing after each poll means the next request sets the cookie afresh from
                // SessionCookie.
                restClient.ClearCookies(url);
            }
        }

        /// <summary>
        /// Returns the last non-blank path segment, or null if there is none. For example,
        /// ".../file/abc123/" gives "abc123".
        /// </summary>
        private static string GetDataIdFromUrl(string url) => url.Split('/').LastOrDefault(x => !string.IsNullOrWhiteSpace(x));

        /// <summary>
        /// Posts to ScanUrl/file/{dataId}/cancel. Request and parse failures are logged rather than
        /// thrown, so callers go on to their own throw. Only a token that is already cancelled on
        /// entry throws, and it does so before the try.
        /// </summary>
        private async Task CancelScan(string dataId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var url = _scanRequest.ScanUrl.CombineAsUri("file", dataId, "cancel");

            var restClient = _restClientFactory.GetHttpClient(EnvironmentVariable.MdCoreCertificateValidationType);
            var requestMessage = new RestRequest(HttpMethod.Post, url);

            if (!string.IsNullOrEmpty(_scanRequest.ApiKey))
            {
                requestMessage.Headers.Add("apikey", _scanRequest.ApiKey);
            }

            restClient.SetCookies(url, _scanRequest.SessionCookie);
            try
            {
                using (var responseMessage = await restClient
                    .SendAsync(requestMessage, HttpCompletionOption.ResponseContentRead, null, cancellationToken).ConfigureAwait(false))
                {
                    var responseString = await responseMessage.Content.ReadAsStringAsync(cancellationToken)
                                                              .ConfigureAwait(false);
                    var cancelScanResult = JsonConvert.DeserializeObject<CancelScanResult>(responseString);
                    // An error reported by the server in the cancel response is logged only and
                    // does not stop the caller.
                    if (cancelScanResult != null && cancelScanResult.HasError) Log.Error("Scanner: CancelScan Failed - Error: {scanResultError}\n" + _objectTemplateLog.Template, new[] { cancelScanResult.Error }.Concat<object>(_objectTemplateLog.DataObjects).ToArray());
                }
            }
            catch (Exception exception)
            {
                if (exception is WebException webException)
                {
                    // For a WebException, the response body is logged first when one exists. The
                    // generic error line below is then logged for every exception.
                    var response = await GetResponseExceptionMessage(webException, cancellationToken).ConfigureAwait(false);
                    if (response is not null)
                    {
                        Log.Error(exception, $"Scanner: CancelScan Failed - \nPageContent: {{cancelResponse}}\n" + _objectTemplateLog.Template, new[] { response }.Concat<object>(_objectTemplateLog.DataObjects).ToArray());
                    }

                }
                Log.Error(exception, $"Scanner: CancelScan Failed\n" + _objectTemplateLog.Template, _objectTemplateLog.DataObjects);                
            }
            finally
            {
                restClient.ClearCookies(url);
            }
            
        }

        /// <summary>
        /// Returns the body of the failed response, or null when there is no response stream. The
        /// token is checked only on entry, because ReadToEndAsync here is not given one.
        /// </summary>
        private static async Task<string> GetResponseExceptionMessage(WebException webException, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var responseStm = webException.Response?.GetResponseStream();
            if (responseStm == null) return null;

            using var reader = new StreamReader(responseStm);

            var pageContent = await reader.ReadToEndAsync().ConfigureAwait(false);
            return pageContent;
        }
    }
}
