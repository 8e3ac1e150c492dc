namespace jalridex.mdcs.common;

public static class UriUtils
{
    /// <summary>
    /// Appends path segments to the base address with single slashes between them, e.g.
    /// https://host:8008/ + "file", "abc" gives https://host:8008/file/abc.
    /// </summary>
    public static string Combine(this Uri baseUri, params string[] segments) =>
        Join(baseUri.AbsoluteUri, segments);

    public static Uri CombineAsUri(this Uri baseUri, params string[] segments) => new(Combine(baseUri, segments));

    /// <summary>
    /// Builds scheme://host (the host may carry a port) followed by the path segments.
    /// </summary>
    public static string Build(string scheme, string host, params string[] segments) =>
        Join($"{scheme}://{host.Trim('/')}", segments);

    public static string EncodeUrl(string value) => Uri.EscapeDataString(value);

    private static string Join(string baseUrl, IEnumerable<string> segments)
    {
        var parts = segments.Where(s => !string.IsNullOrEmpty(s)).Select(s => s.Trim('/'));
        return string.Join('/', parts.Prepend(baseUrl.TrimEnd('/')));
    }
}
