/*
 * Keys ending in "/" count as folders: "a/b/" yes, "a/b" no.
 */
namespace jalridex.mdss.discovery.googlecloud.service;

internal static class ObjectHelper
{
    public static bool IsFolder(this string key)
    {
        return key.EndsWith("/", StringComparison.Ordinal);
    }
}
