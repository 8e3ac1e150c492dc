/*
 * Downloads an object with an HTTP GET, using Basic authentication built from credentials carried
 * in the description's headers. Each attempt runs inside a Polly policy that retries up to three
 * times on HttpRequestException or TaskCanceledException, waiting longer each time. The body of
 * the first successful response is returned as a stream. If every attempt fails with
 * HttpRequestException, the error is logged and wrapped in DownloadObjectException.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using Polly;
using Polly.Retry;
using Serilog;

namespace jalridex.mdss.downloader
{
    internal sealed class ObjectDownloaderRestNetworkCredentials : IObjectDownloader
    {
        private readonly IHttpClientFactory _restClientFactory;
        /// <summary>
        /// These are keys looked up in the description's Headers to get the Basic credentials; they
        /// are not sent as headers themselves.
        /// </summary>
        private const string UsernameHeaderKey = "Username";
        private const string PasswordHeaderKey = "Password";

        public ObjectDownloaderRestNetworkCredentials(IHttpClientFactory restClientFactory)
        {
            _restClientFactory = restClientFactory;
        }

        public async Task<ContentData> DownloadObject(DownloadObjectInformation downloadObjectInformation, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var downloadInformation = (RestNetworkCredentialsDownloadObjectInformation)downloadObjectInformation;

            // Waits are 2^attempt seconds, so 2 s, 4 s and then 8 s: a failing download gives up
            // after four tries and about 14 s of waiting.
            var retryPolicy = Policy
                .Handle<HttpRequestException>()
                .Or<TaskCanceledException>()
                .WaitAndRetryAsync(
                    3,
                    retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
                    (exception, timeSpan, retryCount, context) =>
                    {
                        Log.Warning($"Retry {retryCount} encountered an error: {exception.Message}. Waiting {timeSpan} before next retry.");
                    }
                );

            try
            {
                return await retryPolicy.ExecuteAsync(async () =>
                {
                    // A new request is built on each attempt because an HttpRequestMessage cannot
                    // be sent twice.
                    using var message = new RestRequest(HttpMethod.Get, downloadInformation.DownloadEndpoint);

                    var httpClient = _restClientFactory.CreateClient(HttpClientName.BasicClient);
                    // The string username:password is ASCII-encoded and then Base64-encoded; for
                    // example, user "a" with password "b" gives "YTpi".
                    var basicAuthKey = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{downloadInformation.Headers[UsernameHeaderKey]}:{downloadInformation.Headers[PasswordHeaderKey]}"));
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", basicAuthKey);

                    var response = await httpClient.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                    // A non-success status throws HttpRequestException, so HTTP error codes are
                    // retried in the same way as network failures.
                    response.EnsureSuccessStatusCode();

                    return new StreamContentData
                    {
                        Content = await response.Content.ReadAsStreamAsync(cancellationToken),
                        Length = downloadObjectInformation.Length,
                        ObjectContentDataStatus = ObjectContentDataStatus.Valid
                    };
                });
            }
            catch (HttpRequestException exception)
            {
                // This is reached only after the retries are used up; a final
                // TaskCanceledException escapes without being wrapped.
                Log.Error(exception, "({LibraryName}) An error has occurred during file downloading", LoggerName.Retriever);
                throw new DownloadObjectException(exception);
            }
        }
    }
}
