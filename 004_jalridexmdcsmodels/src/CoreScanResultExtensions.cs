/*
 * Interprets a deserialized scan result. It classifies the result as malicious, sensitive,
 * vulnerable, blocked or failing sanitization, and turns its nested fields into counts, a
 * converted file name and a UTC scan date. Every DLP count goes through GetDlpHitsJObject, which
 * returns data only when HasSensitiveData holds, so hits are zero whenever the DLP verdict is not
 * 1 or 2. The hits are walked as a JObject because their keys are dynamic. Missing nested objects
 * are absorbed by null-conditional access and give false, zero, an empty string or
 * DateTime.MinValue.
 */
using System.Globalization;
using Newtonsoft.Json.Linq;

#nullable enable

namespace jalridex.mdcs.models;

public static class CoreScanResultExtensions
{
    /// <summary>
    /// Values of ScanAllResultI and of the per-engine ScanResultI that these checks treat as
    /// detections; the AV count uses only the first two.
    /// </summary>
    private const int CoreScanResultInfected = 1;
    private const int CoreScanResultSuspicious = 2;
    private const int CoreScanResultBlocklisted = 8;

    public static bool HasMaliciousContent(this CoreScanResult coreScanResult)
    {
        // A null ScanResults makes the pattern fail, so a result without scan data is not
        // malicious.
        return coreScanResult.ScanResults?.ScanAllResultI is CoreScanResultInfected or CoreScanResultSuspicious or CoreScanResultBlocklisted;
    }

    public static bool HasSensitiveData(this CoreScanResult coreScanResult)
    {
        return coreScanResult.DlpInfo?.Verdict is 1 or 2;
    }

    public static bool HasVulnerabilities(this CoreScanResult coreScanResult)
    {
        // The property pattern checks each level for null before reading HasVulnerability, so any
        // missing level gives false.
        return coreScanResult.VulnerabilityInfo is { VulnerabilityInfoResult.DetectedProduct.HasVulnerability: true };
    }

    public static long GetAvMalwareDetectionCount(this CoreScanResult coreScanResult)
    {
        // Counts engines reporting infected or suspicious; blocklisted (8) is not counted here,
        // and missing details give 0.
        return coreScanResult.ScanResults?.ScanDetails?.Count(e => e.ScanResultI is CoreScanResultInfected or CoreScanResultSuspicious) ?? 0;
    }

    public static long GetTotalDlpHitsCount(this CoreScanResult coreScanResult)
    {
        var hitsObject = GetDlpHitsJObject(coreScanResult);
        if (hitsObject is null || !hitsObject.Properties().Any())
        {
            return 0;
        }

        // The first Values() on each entry's Hits property yields the Hits token, and the second
        // yields that token's children, or the token itself if it is a single value. So a Hits
        // array of three elements adds 3, and a scalar Hits adds 1 whatever its number.
        return hitsObject.Properties()
            .Select(property => property.Value.Values<JProperty>().Where(HasHitsProperty).Values().Values())
            .Select(propertyHits => propertyHits.Count())
            .Sum();
    }

    private static bool HasHitsProperty(JProperty? jProperty)
    {
        // Ordinal, case-sensitive match on the name; a null property never matches.
        return string.Equals("Hits", jProperty?.Name);
    }

    public static long GetCcnDlpHitsCount(this CoreScanResult coreScanResult)
    {
        return coreScanResult.GetDlpHitsCount("ccn");
    }

    public static long GetSsnDlpHitsCount(this CoreScanResult coreScanResult)
    {
        return coreScanResult.GetDlpHitsCount("ssn");
    }

    private static long GetDlpHitsCount(this CoreScanResult coreScanResult, string hitName)
    {
        var hitsObject = GetDlpHitsJObject(coreScanResult);
        // The key match is exact and case-sensitive, so "CCN" would not find "ccn"; a missing key
        // gives 0.
        var containerPropertyContainingHitCounter = hitsObject?.Properties().FirstOrDefault(e => e.Name == hitName);
        if (containerPropertyContainingHitCounter is null)
        {
            return 0;
        }

        return containerPropertyContainingHitCounter.Value.Values<JProperty>()
            .Where(HasHitsProperty).Values().Values().Count();
    }

    public static long GetRegexDlpHitsCount(this CoreScanResult coreScanResult, string displayName)
    {
        var hitsObject = GetDlpHitsJObject(coreScanResult);
        if (hitsObject is null || !hitsObject.Properties().Any())
        {
            return 0;
        }

        var matchingHitsProperties = hitsObject.Properties()
            .Where(e => e.Value.Values<JProperty>().FirstOrDefault(f => f.Name == "DisplayName")?.Value.Value<string>() == displayName)
            .ToList();
        if (!matchingHitsProperties.Any())
        {
            return 0;
        }

        return matchingHitsProperties
            .Select(property => property.Value.Values<JProperty>().Where(HasHitsProperty).Values().Values())
            .Select(propertyHits => propertyHits.Count())
            .Sum();
    }

    private static JObject? GetDlpHitsJObject(CoreScanResult coreScanResult)
    {
        // Gating on the verdict keeps every DLP count at zero for results whose verdict is not 1
        // or 2, even when hits are present.
        if (!coreScanResult.HasSensitiveData())
        {
            return null;
        }

        if (coreScanResult.DlpInfo?.Hits is not null)
        {
            // Converts the hits to a JObject so their dynamic keys can be walked generically.
            return JObject.FromObject(coreScanResult.DlpInfo.Hits);
        }

        return null;
    }

    public static long GetVulnerabilitiesCount(this CoreScanResult coreScanResult)
    {
        // The unguarded member access is reached only after HasVulnerabilities has proved the
        // chain non-null; a null list still gives 0.
        return coreScanResult.HasVulnerabilities() ? coreScanResult.VulnerabilityInfo.VulnerabilityInfoResult.DetectedProduct.Vulnerabilities?.Count ?? 0 : 0;
    }

    public static string GetConvertedDestinationFileName(this CoreScanResult coreScanResult)
    {
        return string.IsNullOrEmpty(coreScanResult.ProcessInfo?.PostProcessing?.ConvertedDestination)
            ? string.Empty
            : coreScanResult.ProcessInfo.PostProcessing.ConvertedDestination;
    }

    public static DateTime GetScanDate(this CoreScanResult coreScanResult)
    {
        var scanDateInUtc = coreScanResult.ScanResults?.StartTime;
        if (string.IsNullOrEmpty(scanDateInUtc))
        {
            return DateTime.MinValue;
        }

        // AdjustToUniversal converts a time with an offset to UTC, so 10:00 at +02:00 becomes
        // 08:00; text that does not parse gives DateTime.MinValue, the same as a missing value.
        var success = DateTime.TryParse(scanDateInUtc, CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal, out var coreScanReturnedDate);
        return !success ? DateTime.MinValue : coreScanReturnedDate;
    }

    public static bool IsBlockedOrHasVulnerabilities(this CoreScanResult coreScanResult)
    {
        return coreScanResult is not null && (coreScanResult.IsBlocked() || coreScanResult.HasVulnerabilities());
    }

    public static bool IsBlocked(this CoreScanResult coreScanResult)
    {
        // Trims and ignores case, so " blocked " counts; a null at any level compares false.
        return string.Equals(coreScanResult?.ProcessInfo?.Result?.Trim(), "Blocked", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsSanitizationFailed(this CoreScanResult coreScanResult)
    {
        // Compares the whole string case-insensitively, without trimming.
        return string.Equals(coreScanResult?.ProcessInfo?.PostProcessing?.ActionsFailed, "Sanitization Failed", StringComparison.OrdinalIgnoreCase);
    }
}
