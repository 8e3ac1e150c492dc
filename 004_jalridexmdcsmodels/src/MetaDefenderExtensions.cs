/*
 * Tells whether a MetaDefenderCore endpoint is the cloud service or a local instance, and builds a
 * label for it.
 */
namespace jalridex.mdcs.models;

/// <summary>
/// Represents MetaDefender extension methods.
/// </summary>
public static class MetaDefenderExtensions
{
    private const string MdCloudApiBaseUrl = "https://api.metadefender.com/v4/";

    public static bool IsMdCloud(this MetaDefenderCore mdCore)
    {
        // The match is exact apart from case, so the base URL without its trailing slash is not
        // treated as cloud.
        return string.Equals(mdCore.Url, MdCloudApiBaseUrl, StringComparison.OrdinalIgnoreCase);
    }

    public static string DisplayName(this MetaDefenderCore mdCore)
    {
        // A non-cloud endpoint with a workflow rule shows as "url - rule"; in all other cases the
        // label is the bare URL.
        return !mdCore.IsMdCloud() && !string.IsNullOrWhiteSpace(mdCore.WorkflowRule) ? $"{mdCore.Url} - {mdCore.WorkflowRule}" : mdCore.Url;
    }
}
