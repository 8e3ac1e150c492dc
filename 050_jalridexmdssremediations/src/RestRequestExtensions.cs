using jalridex.mdcs.common;

namespace jalridex.mdss.remediations;

internal static class RestRequestExtensions
{
    public static void AddHeader(this RestRequest request, string name, string value) => request.Headers.Add(name, value);

    /// <summary>No session cookie (none is known for an instance reached by its API key) sends no Cookie header.</summary>
    public static void AddCookie(this RestRequest request, string? cookie)
    {
        if (!string.IsNullOrEmpty(cookie))
        {
            request.Headers.Add("Cookie", cookie);
        }
    }
}
