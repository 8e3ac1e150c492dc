using System.Text.RegularExpressions;
using Amazon;

namespace jalridex.mdcs.amazon;

/// <summary>
/// Provides utility methods for handling AWS region endpoints.
/// </summary>
public static class RegionEndpointHelper
{
    /// <summary>
    /// Retrieves the AWS RegionEndpoint object based on the provided region and service URLs.
    /// </summary>
    public static RegionEndpoint GetRegionEndpoint(string regionEndpoint, IDictionary<string, string>? serviceUrl)
    {
        // An explicit region always wins over anything parsed from the URL.
        if (!string.IsNullOrWhiteSpace(regionEndpoint))
            return RegionEndpoint.GetBySystemName(regionEndpoint);

        if (serviceUrl != null && serviceUrl.TryGetValue(ServiceUrlConstants.S3ServiceUrl, out var value) &&
            !string.IsNullOrEmpty(value))
        {
            // For example, "bucket.s3.eu-west-1.amazonaws.com" and "s3-us-west-2.amazonaws.com"
            // give "eu-west-1" and "us-west-2". A match that runs over 100 ms throws
            // RegexMatchTimeoutException.
            var match = Regex.Match(value, @"s3[.-](?<region>[a-z0-9-]+)\.", RegexOptions.None,
                TimeSpan.FromMilliseconds(100));

            if (match.Success) return RegionEndpoint.GetBySystemName(match.Groups["region"].Value);
        }

        // Reached when the region is blank and the URL is absent, empty or unparsable.
        throw new ArgumentException("Region endpoint could not be determined from the provided information.");
    }
}
