/*
 * Shared base whose NormalizeUrl strips every leading and trailing slash.
 */
namespace jalridex.mdss.ocm;

public abstract class StringNormalizedParameters
{
    protected static string NormalizeUrl(string url) => url.Trim('/');
}
