/*
 * Downloads an object with a plain HTTP GET and returns its body as a stream. The description is
 * cast to RestDownloadObjectInformation, and its optional headers are copied onto the request
 * without validation. A named client from IHttpClientFactory then sends the request. HTTP failures
 * are logged and rethrown as DownloadObjectException.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdss.downloader
{
    internal sealed class ObjectDownloaderRest : IObjectDownloader
    {
        private readonly IHttpClientFactory _restClientFactory;

        public ObjectDownloaderRest(IHttpClientFactory restClientFactory)
        {
            _restClientFactory = restClientFactory;
        }

        public async Task<ContentData> DownloadObject(DownloadObjectInformation downloadObjectInformation, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The cast throws InvalidCastException for any other description type, and that
            // exception is not caught below.
            var downloadInformation = (RestDownloadObjectInformation)downloadObjectInformation;

            using var message = new RestRequest(HttpMethod.Get, downloadInformation.DownloadEndpoint);
            if (downloadInformation.Headers != null)
            {
                foreach (var header in downloadInformation.Headers.Keys)
                    message.Headers.TryAddWithoutValidation(header, downloadInformation.Headers[header]);
            }

            try
            {
                var httpClient = _restClientFactory.CreateClient(HttpClientName.BasicClient);
                // ResponseHeadersRead returns once the headers arrive, so the body is streamed as
                // the caller reads Content instead of being buffered here.
                var response = await httpClient.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                // A non-success status throws HttpRequestException, which the catch below turns
                // into DownloadObjectException.
                response.EnsureSuccessStatusCode();

                // Length comes from the description, not from the response headers.
                return new StreamContentData
                {
                    Content = await response.Content.ReadAsStreamAsync(cancellationToken),
                    Length = downloadObjectInformation.Length,
                    ObjectContentDataStatus = ObjectContentDataStatus.Valid
                };
            }
            catch (HttpRequestException exception)
            {
                Log.Error(exception, "({LibraryName}) An error has occurred during file downloading", LoggerName.Retriever);
                throw new DownloadObjectException(exception);
            }
        }
    }
}
