/*
 * Downloads a sanitized object as a stream from the scan instance that produced it.
 * GetSanitizedCdrObject picks the MdCloud or MdCore path by scan instance type; both paths build
 * the same converted-file request. A failed status, missing content or HTTP error raises
 * DeepCdrPostActionException. The MdCloud path first reads a JSON reply naming the file's
 * location, then downloads from that location.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations;

public sealed class SanitizedObjectRetriever(IHttpClientFactory restClientFactory) : ISanitizedObjectRetriever
{
    public async Task<System.IO.Stream> GetSanitizedCdrObject(SanitizerData sanitizerData, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        System.IO.Stream sanitizedDownloadStream;
        // Any type other than MdCloud, including MdCore, takes the MdCore path.
        if (sanitizerData.ScanInstanceMessage.ScanInstanceType == ScanInstanceType.MdCloud)
        {
            sanitizedDownloadStream = await GetSanitizedCdrObjectFromMdCloud(sanitizerData, cancellationToken);
        }
        else
        {
            sanitizedDownloadStream = await GetSanitizedCdrObjectFromMdCore(sanitizerData, cancellationToken);
        }

        return sanitizedDownloadStream;
    }

    private async Task<System.IO.Stream> GetSanitizedCdrObjectFromMdCore(SanitizerData sanitizerData, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var sanitizedObjectUri = BuildUri(sanitizerData);
        var httpClient = restClientFactory.CreateClient(HttpClientName.BasicClient);
        var restRequest = CreateRequestMessage(sanitizedObjectUri, sanitizerData);

        try
        {
            // ResponseHeadersRead returns once the headers arrive, so the body is streamed rather
            // than buffered, and the returned stream reads from the open response.
            var restResponse = await httpClient.SendAsync(restRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            // Null content is treated like an error status; the error message includes the status
            // code and, when present, the response body.
            if (!restResponse.IsSuccessStatusCode || restResponse.Content == null)
            {
                var body = restResponse.Content == null ? "No content" : await restResponse.Content.ReadAsStringAsync(cancellationToken);
                throw new DeepCdrPostActionException($"Cannot retrieve sanitized object. \nStatusCode: {restResponse.StatusCode}. \nContent: {body}");
            }

            // Only vendor type 21 is wrapped with SislEncryption.WrapsStream; every other storage
            // gets the raw response stream.
            if (sanitizerData.StorageToUploadSanitizedObject.StorageType.VendorType == 21)
            {
                return SislEncryption.WrapsStream(await restResponse.Content.ReadAsStreamAsync(cancellationToken), false);
            }

            return await restResponse.Content.ReadAsStreamAsync(cancellationToken);
        }
        catch (HttpRequestException e)
        {
            // Only HttpRequestException is wrapped here, with the URI and the original as inner
            // exception; cancellation exceptions pass through unchanged.
            throw new DeepCdrPostActionException($"Unable to download sanitized file using URL {sanitizedObjectUri}", e);
        }
    }

    /// <summary>
    /// Makes two requests: the first asks the scan instance where the sanitized file is, and the
    /// second downloads it from that location.
    /// </summary>
    private async Task<System.IO.Stream> GetSanitizedCdrObjectFromMdCloud(SanitizerData sanitizerData, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var sanitizedObjectUri = BuildUri(sanitizerData);
        var httpClient = restClientFactory.CreateClient(HttpClientName.BasicClient);
        var restRequest = CreateRequestMessage(sanitizedObjectUri, sanitizerData);

        try
        {
            var restResponse = await httpClient.SendAsync(restRequest, cancellationToken);
            if (!restResponse.IsSuccessStatusCode || restResponse.Content == null)
            {
                var errorBody = restResponse.Content == null ? "No content" : await restResponse.Content.ReadAsStringAsync(cancellationToken);
                throw new DeepCdrPostActionException($"Cannot retrieve sanitized file. \nStatusCode: {restResponse.StatusCode}. \nContent: {errorBody}");
            }

            var result = JsonParser<SanitizedMdCloudResult>.Deserialize(await restResponse.Content.ReadAsStringAsync(cancellationToken));

            // A null parse result or a missing SanitizedFilePath is reported as a
            // DeepCdrPostActionException that includes the reply body.
            if (result?.SanitizedFilePath == null)
            {
                var errorBody = await restResponse.Content.ReadAsStringAsync(cancellationToken);
                throw new DeepCdrPostActionException($"Cannot retrieve sanitized file. \nStatusCode: {restResponse.StatusCode}. \nContent: {errorBody}");
            }

            var httpClient2 = restClientFactory.CreateClient(HttpClientName.BasicClient);
            // The location must be an absolute URI; new Uri throws UriFormatException for a
            // relative or malformed path, and that exception is not wrapped.
            var sanitizedFileUri = new Uri(result.SanitizedFilePath);
            // This request is built without CreateRequestMessage, so it carries no apikey header
            // or session cookie.
            var restRequest2 = new RestRequest(HttpMethod.Get, sanitizedFileUri);
            restResponse = await httpClient2.SendAsync(restRequest2, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            if (!restResponse.IsSuccessStatusCode || restResponse.Content == null)
            {
                var body2 = restResponse.Content == null ? "No content" : await restResponse.Content.ReadAsStringAsync(cancellationToken);
                throw new DeepCdrPostActionException($"Cannot retrieve sanitized object. \nStatusCode: {restResponse.StatusCode}. \nContent: {body2}");
            }

            if (sanitizerData.StorageToUploadSanitizedObject.StorageType.VendorType == 21)
            {
                return SislEncryption.WrapsStream(await restResponse.Content.ReadAsStreamAsync(cancellationToken), false);
            }
            
            return await restResponse.Content.ReadAsStreamAsync(cancellationToken);
        }
        catch (HttpRequestException e)
        {
            throw new DeepCdrPostActionException($"Unable to download sanitized file using URL {sanitizedObjectUri}", e);
        }
    }

    /// <summary>
    /// Joins the scan instance URL, the fixed segment file/converted and the scan data id with
    /// UriUtils.Combine; a malformed scan instance URL throws from new Uri before any request is
    /// sent.
    /// </summary>
    private static Uri BuildUri(SanitizerData sanitizerData)
    {
        return new Uri(UriUtils.Combine(new Uri(sanitizerData.ScanInstanceMessage.Url), "file/converted", sanitizerData.ScanDataId));
    }

    /// <summary>
    /// Every request gets the apikey header; only MdCore instances also get the session cookie.
    /// </summary>
    private static RestRequest CreateRequestMessage(Uri uri, SanitizerData sanitizerData)
    {
        var httpRequestMessage = new RestRequest(HttpMethod.Get, uri);

        if (sanitizerData.ScanInstanceMessage.ScanInstanceType == ScanInstanceType.MdCore)
        {
            httpRequestMessage.AddCookie(sanitizerData.ScanInstanceMessage.MdCoreSessionCookie);
        }

        httpRequestMessage.AddHeader("apikey", sanitizerData.ScanInstanceMessage.ApiKey);

        return httpRequestMessage;
    }
}
