using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning;

internal static class RestRequestExtensions
{
    /// <summary>
    /// Sends the scan server's session cookie back with the request; a blank cookie sends none.
    /// </summary>
    public static void AddCookie(this RestRequest request, string? cookie)
    {
        if (!string.IsNullOrWhiteSpace(cookie))
        {
            request.AddHeader("Cookie", cookie);
        }
    }

    public static string Combine(this string baseUrl, params string[] segments) => new Uri(baseUrl).Combine(segments);

    public static Uri CombineAsUri(this string baseUrl, params string[] segments) => new Uri(baseUrl).CombineAsUri(segments);
}
