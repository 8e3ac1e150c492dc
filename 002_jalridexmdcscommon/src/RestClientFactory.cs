/*
 * Provides HTTP clients in two ways: named clients from an optional IHttpClientFactory, and shared
 * RestClient instances, one per CertificateValidationType. Each shared client is built on a
 * handler from IHttpClientHandlerFactory. A RestClient keeps the handler's cookie container, so
 * cookies set for a server address go out on later requests to it. When a progress handler is
 * given, SendAsync wraps the request body in ProgressContent, which copies the body in chunks and
 * reports the bytes sent after each one.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;

namespace jalridex.mdcs.common;

public interface IRestClient
{
    Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption,
        ProgressHandler? progressHandler, CancellationToken cancellationToken = default);

    void SetCookies(Uri uri, string? cookies);
    void SetCookies(string url, string? cookies);
    void ClearCookies(Uri? uri);
    void ClearCookies(string url);
}

public interface IRestClientFactory
{
    /// <summary>
    /// A named client registered with AddHttpClient (HttpClientName).
    /// </summary>
    HttpClient CreateClient(string name);

    /// <summary>
    /// A shared client whose server certificates are checked as the given type says.
    /// </summary>
    IRestClient GetHttpClient(CertificateValidationType certificateValidationType);
}

public interface IHttpClientHandlerFactory
{
    HttpClientHandler CreateHandler(CertificateValidationType certificateValidationType);
}

public sealed class HttpClientHandlerFactory : IHttpClientHandlerFactory
{
    /// <summary>
    /// A handler that keeps cookies and checks server certificates as the type says; Default and
    /// SaveCertificate keep the normal check.
    /// </summary>
    public HttpClientHandler CreateHandler(CertificateValidationType certificateValidationType) => new()
    {
        UseCookies = true,
        CookieContainer = new CookieContainer(),
        ServerCertificateCustomValidationCallback = certificateValidationType switch
        {
            CertificateValidationType.IgnoreChainErrors => (_, _, _, errors) =>
                errors is SslPolicyErrors.None or SslPolicyErrors.RemoteCertificateChainErrors,
            CertificateValidationType.IgnoreAllErrors => (_, _, _, _) => true,
            _ => null
        }
    };
}

/// <summary>
/// Clients are shared per validation type across factory instances, so a transient factory does
/// not open new connections each time.
/// </summary>
public sealed class RestClientFactory(IHttpClientHandlerFactory httpClientHandlerFactory, IHttpClientFactory? httpClientFactory = null)
    : IRestClientFactory
{
    /// <summary>
    /// Static, so every factory instance shares these clients, and once created they are never
    /// removed or disposed.
    /// </summary>
    private static readonly ConcurrentDictionary<CertificateValidationType, RestClient> Clients = new();

    /// <summary>
    /// Throws InvalidOperationException when the factory was built without an IHttpClientFactory.
    /// </summary>
    public HttpClient CreateClient(string name) =>
        (httpClientFactory ?? throw new InvalidOperationException("No IHttpClientFactory is registered (AddMdssHttpClient)."))
        .CreateClient(name);

    /// <summary>
    /// On concurrent first calls for one type the value factory can run more than once, but only
    /// one client is kept and returned to all callers.
    /// </summary>
    public IRestClient GetHttpClient(CertificateValidationType certificateValidationType) =>
        Clients.GetOrAdd(certificateValidationType, type => new RestClient(httpClientHandlerFactory.CreateHandler(type)));
}

/// <summary>
/// An HttpClient with its own cookie container, so session cookies can be set per server address.
/// </summary>
internal sealed class RestClient : IRestClient
{
    private readonly CookieContainer _cookies;
    private readonly HttpClient _httpClient;

    public RestClient(HttpClientHandler handler)
    {
        // This is the container the handler sends from, so SetCookies and ClearCookies change what
        // later requests carry.
        _cookies = handler.CookieContainer;
        // No client timeout: a request ends only when it completes, fails or its cancellation
        // token fires.
        _httpClient = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
    }

    /// <summary>
    /// With a progress handler, the request body reports each written chunk as upload progress.
    /// </summary>
    public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption,
        ProgressHandler? progressHandler, CancellationToken cancellationToken = default)
    {
        // The original content is wrapped, not copied, and the wrapper disposes it along with
        // itself. A request without content has nothing to report.
        if (progressHandler != null && request.Content != null)
            request.Content = new ProgressContent(request.Content,
                args => progressHandler.TriggerUploadProgress(request, args));

        return _httpClient.SendAsync(request, completionOption, cancellationToken);
    }

    public void SetCookies(Uri uri, string? cookies)
    {
        // Blank input is ignored; otherwise the string is parsed as Set-Cookie header values for
        // that address.
        if (!string.IsNullOrWhiteSpace(cookies))
            _cookies.SetCookies(uri, cookies);
    }

    /// <summary>
    /// new Uri throws for a relative or malformed url.
    /// </summary>
    public void SetCookies(string url, string? cookies) => SetCookies(new Uri(url), cookies);

    public void ClearCookies(Uri? uri)
    {
        if (uri == null)
            return;

        // Marking each cookie expired keeps it from being sent with later requests to that
        // address.
        foreach (Cookie cookie in _cookies.GetCookies(uri))
            cookie.Expired = true;
    }

    public void ClearCookies(string url) => ClearCookies(new Uri(url));
}

/// <summary>
/// TotalBytes is null when the body's length is unknown.
/// </summary>
public sealed class UploadProgressEventArgs(long bytesTransferred, long? totalBytes) : EventArgs
{
    public long BytesTransferred { get; } = bytesTransferred;
    public long? TotalBytes { get; } = totalBytes;
}

internal sealed class ProgressContent : HttpContent
{
    /// <summary>
    /// Chunk size of the copy loop, 81920 bytes.
    /// </summary>
    private const int BufferSize = 81920;
    private readonly HttpContent _inner;
    private readonly Action<UploadProgressEventArgs> _report;

    public ProgressContent(HttpContent inner, Action<UploadProgressEventArgs> report)
    {
        _inner = inner;
        _report = report;
        // Copies the inner headers so Content-Type and Content-Length still go out with the
        // wrapped body.
        foreach (var header in inner.Headers)
            Headers.TryAddWithoutValidation(header.Key, header.Value);
    }

    protected override async Task SerializeToStreamAsync(Stream stream, TransportContext? context)
    {
        // Null when the inner content declares no length.
        var total = _inner.Headers.ContentLength;
        await using var source = await _inner.ReadAsStreamAsync().ConfigureAwait(false);
        var buffer = new byte[BufferSize];
        long sent = 0;
        int read;
        while ((read = await source.ReadAsync(buffer).ConfigureAwait(false)) > 0)
        {
            await stream.WriteAsync(buffer.AsMemory(0, read)).ConfigureAwait(false);
            sent += read;
            // Reports the running total after each write. A 200000-byte body whose reads fill the
            // buffer reports 81920, 163840 and 200000, each with total 200000.
            _report(new UploadProgressEventArgs(sent, total));
        }
    }

    protected override bool TryComputeLength(out long length)
    {
        // Gives -1 and false when no length is declared, so the body is sent without a known
        // length.
        length = _inner.Headers.ContentLength ?? -1;
        return length >= 0;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            _inner.Dispose();
        base.Dispose(disposing);
    }
}
