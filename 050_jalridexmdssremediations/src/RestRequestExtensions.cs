using jalridex.mdcs.common;

namespace jalridex.mdss.remediations;

internal static class RestRequestExtensions
{
    public static void AddHeader(this RestRequest request, string name, string value) => request.Headers.Add(name, value);

    public static void AddCookie(this RestRequest request, string cookie) => request.Headers.Add("Cookie", cookie);
}
