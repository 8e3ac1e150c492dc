/*
 * Extension methods that read malware verdicts, DLP hit counts, vulnerability counts and process
 * status strings from a core scan result. Every DLP counter goes through GetDlpHitsJsonElement,
 * which turns the loosely typed Hits object into a JsonElement and returns a JSON null element
 * unless HasSensitiveData is true. Because of that, all DLP counts depend on the verdict check.
 * Most members accept a null result or null nested parts and return false, zero, an empty string
 * or DateTime.MinValue.
 */
using System.Globalization;
using System.Text.Json;
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

public static class CoreScanResultExtensions
{
    /// <summary>
    /// Engine verdict codes counted as malicious by both HasMaliciousContent and
    /// GetAvMalwareDetectionCount.
    /// </summary>
    private const int CoreScanResultInfected = 1;
    private const int CoreScanResultSuspicious = 2;

    /// <summary>
    /// Determines whether the core scan result indicates the presence of malicious content.
    /// </summary>
    /// <param name="coreScanResult">The core scan result to evaluate.</param>
    /// <returns>True if the scan result is infected or suspicious; otherwise, false.</returns>
    public static bool HasMaliciousContent(this CoreScanResultDto coreScanResult)
    {
        var verdict = coreScanResult?.ScanResults?.ScanAllResultI;
        // The pattern test fails on null, so a null result, a missing ScanResults or a missing
        // overall verdict returns false.
        return verdict is CoreScanResultInfected or CoreScanResultSuspicious;
    }

    /// <summary>
    /// Determines whether the core scan result contains sensitive data.
    /// </summary>
    /// <param name="coreScanResult">The core scan result to evaluate.</param>
    /// <returns>True if the file has sensitive data; otherwise, false.</returns>
    public static bool HasSensitiveData(this CoreScanResultDto coreScanResult)
    {
        var verdict = coreScanResult?.DlpInfo?.Verdict;
        // Only Verdict values 1 and 2 count, and a null DlpInfo or Verdict gives false; this check
        // also gates every DLP hit count below.
        return verdict is 1 or 2;
    }

    /// <summary>
    /// Determines whether the core scan result contains any vulnerabilities.
    /// </summary>
    /// <param name="coreScanResult">The core scan result to evaluate.</param>
    /// <returns>True if at least one vulnerability was detected; otherwise, false.</returns>
    public static bool HasVulnerabilities(this CoreScanResultDto? coreScanResult)
    {
        return coreScanResult?.VulnerabilityInfo?.VulnerabilityInfoResult?.DetectedProduct?.HasVulnerability == true;
    }

    public static long GetAvMalwareDetectionCount(this CoreScanResultDto coreScanResult)
    {
        // Counts the per-engine entries with verdict 1 or 2, and a missing ScanResults or
        // ScanDetails gives 0. The result itself must not be null, because ScanResults is read
        // without a null check.
        return (coreScanResult.ScanResults?.ScanDetails?.Count(e =>
            e.ScanResultI is CoreScanResultInfected or CoreScanResultSuspicious)) ?? 0;
    }

    public static long GetTotalDlpHitsCount(this CoreScanResultDto coreScanResult)
    {
        var hitsToken = GetDlpHitsJsonElement(coreScanResult);
        if (hitsToken.ValueKind == JsonValueKind.Null) return 0;

        // Each top-level property is a hit category, and only members named exactly Hits inside
        // its object are counted. A category therefore adds one per such member, not one per entry
        // inside it. For example, {ccn:{DisplayName,Hits}, ssn:{DisplayName,Hits}} sums to 2.
        var hitCount = hitsToken.EnumerateObject()
            .Select(property =>
            {
                // Filter the properties to have an array of Hits
                return property.Value.EnumerateObject().Where(HasHitsProperty);
            })
            .Select(propertyHits =>
            {
                // Count number of hits
                return propertyHits.Count();
            })
            .Sum(); // Get the total sum of the hits

        return hitCount;
    }

    /// <summary>
    /// The comparison is ordinal and case-sensitive, so a member named hits does not match.
    /// </summary>
    private static bool HasHitsProperty(JsonProperty jProperty) => string.Equals("Hits", jProperty.Name);

    public static long GetCcnDlpHitsCount(this CoreScanResultDto coreScanResult)
    {
        return coreScanResult.GetDlpHitsCount("ccn");
    }

    public static long GetSsnDlpHitsCount(this CoreScanResultDto coreScanResult)
    {
        return coreScanResult.GetDlpHitsCount("ssn");
    }

    /// <summary>
    /// Looks up a category by its exact property name. Only the first match is counted, and an
    /// absent category gives 0.
    /// </summary>
    private static long GetDlpHitsCount(this CoreScanResultDto coreScanResult, string hitName)
    {
        var hitsToken = GetDlpHitsJsonElement(coreScanResult);

        if (hitsToken.ValueKind == JsonValueKind.Null) return 0;

        var hitPropertyList = hitsToken.EnumerateObject().Where(e => e.Name == hitName).ToList();

        return hitPropertyList.Count == 0
            ? 0
            : (from jProperty in hitPropertyList[0].Value.EnumerateObject() where HasHitsProperty(jProperty) select jProperty).Count();
    }
    
    public static long GetRegexDlpHitsCount(this CoreScanResultDto coreScanResult, string displayName)
    {
        var hitsToken = GetDlpHitsJsonElement(coreScanResult);

        // Unlike the other counters, an Undefined element also returns 0 here.
        if (hitsToken.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null) return 0;

        // Keeps the categories whose first DisplayName member's text equals displayName exactly,
        // and each category must carry a DisplayName member because the first one is indexed
        // directly. The sum below then counts Hits members as GetTotalDlpHitsCount does.
        var matchingJProperties = hitsToken.EnumerateObject()
            .Where(e => e.Value
                .EnumerateObject()
                .Where(f => f.NameEquals("DisplayName"))
                .ToList()[0]
                .Value.ToString() ==  displayName)
            .ToList();
        
        return matchingJProperties.Count == 0
            ? 0
            : matchingJProperties
                .Select(property => property.Value.EnumerateObject().Where(HasHitsProperty))
                .Select(propertyHits => propertyHits.Count())
                .Sum();
    }

    private static JsonElement GetDlpHitsJsonElement(CoreScanResultDto coreScanResult)
    {
        // If there is no sensitive data or Hits is null, a JSON null element comes back, and every
        // caller maps it to 0.
        return coreScanResult.HasSensitiveData() && coreScanResult.DlpInfo?.Hits != null
            ? JsonParser<object>.SerializeToElement(coreScanResult.DlpInfo.Hits)
            : JsonDocument.Parse("null").RootElement;
    }

    public static long GetVulnerabilitiesCount(this CoreScanResultDto? coreScanResult)
    {
        // A null result falls through to the null-conditional chain and yields 0. Otherwise
        // entries are counted only when HasVulnerabilities is true.
        return coreScanResult is null || coreScanResult.HasVulnerabilities()
            ? coreScanResult?.VulnerabilityInfo?.VulnerabilityInfoResult?.DetectedProduct?.Vulnerabilities?.Count() ?? 0
            : 0;
    }

    public static string GetConvertedDestinationFileName(this CoreScanResultDto coreScanResult)
    {
        return string.IsNullOrEmpty(coreScanResult?.ProcessInfo?.PostProcessing?.ConvertedDestination)
            ? string.Empty
            : coreScanResult.ProcessInfo.PostProcessing.ConvertedDestination;
    }

    public static DateTime GetScanDate(this CoreScanResultDto coreScanResult)
    {
        var startTime = coreScanResult?.ScanResults?.StartTime;

        // A missing or empty StartTime gives DateTime.MinValue, and so does text that fails to
        // parse, without an exception.
        if (string.IsNullOrEmpty(startTime)) return DateTime.MinValue;

        // The invariant culture keeps parsing independent of the machine locale. With
        // AdjustToUniversal, a time carrying a zone offset is converted to UTC, while one without
        // zone information is left with Kind Unspecified.
        return !DateTime.TryParse(startTime, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal,
            out var result)
            ? DateTime.MinValue
            : result;
    }

    /// <summary>
    /// Null gives false before either check runs.
    /// </summary>
    public static bool IsBlockedOrHasVulnerabilities(this CoreScanResultDto? coreScanResult)
        => coreScanResult is not null && (IsBlocked(coreScanResult) || HasVulnerabilities(coreScanResult));
    
    /// <summary>
    /// Surrounding whitespace and letter case are ignored, so " blocked " matches, and a null at
    /// any level gives false.
    /// </summary>
    public static bool IsBlocked(this CoreScanResultDto? coreScanResult)
        => string.Equals(coreScanResult?.ProcessInfo?.Result?.Trim(), "Blocked", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Case is ignored here, but unlike IsBlocked, whitespace is not trimmed.
    /// </summary>
    public static bool IsSanitizationFailed(this CoreScanResultDto? coreScanResult)
        => string.Equals(coreScanResult?.ProcessInfo?.PostProcessing?.ActionsFailed, "Sanitization Failed",
            StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A null count makes the lifted comparison false, as zero does.
    /// </summary>
    public static bool HasExtractedFiles(this CoreScanResultDto? coreScanResult)
        => coreScanResult?.ExtractedFiles?.FilesExtractedCount > 0;
}
