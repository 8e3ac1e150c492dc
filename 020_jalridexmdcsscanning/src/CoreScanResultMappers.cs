/*
 * Static mappers that copy each section of the scan server's deserialized report into the shared
 * infrastructure DTOs. Each mapper applies the same null-in, null-out rule to its optional
 * sub-objects, while missing lists become empty lists so consumers can iterate without null
 * checks. Only two places do more than copy: the process result text is also parsed into the
 * ResultI enum, and DLP hits held as raw JSON are rebuilt into a dynamic object keyed by category.
 * Newtonsoft JToken values carry the parts whose shape varies, and they are either serialized to
 * text or converted to typed objects here.
 */
using System.Dynamic;
using Newtonsoft.Json.Linq;
using Dto = jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.scanning;

// Map the sections of the scan server's report (CoreScanResultRest) onto the shared CoreScanResultDto.
// A section the server left out stays null.

internal static class FileInfoMapper
{
    /// <summary>
    /// The parameter's FileInfo is the report's own type, which has Md5 and UploadTimestamp, not
    /// System.IO.FileInfo. Every field is copied as given, with no validation or conversion.
    /// </summary>
    internal static Dto.FileInfo? MapToFileInfo(FileInfo? fileInfo) => fileInfo is null
        ? null
        : new Dto.FileInfo
        {
            FileSize = fileInfo.FileSize,
            UploadTimestamp = fileInfo.UploadTimestamp,
            Md5 = fileInfo.Md5,
            Sha1 = fileInfo.Sha1,
            Sha256 = fileInfo.Sha256,
            FileTypeCategory = fileInfo.FileTypeCategory,
            FileTypeDescription = fileInfo.FileTypeDescription,
            FileTypeExtension = fileInfo.FileTypeExtension,
            DisplayName = fileInfo.DisplayName
        };
}

internal static class ProcessInfoMapper
{
    internal static Dto.ProcessInfo? MapToProcessInfo(ProcessInfo? processInfo) => processInfo is null
        ? null
        : new Dto.ProcessInfo
        {
            PostProcessing = processInfo.PostProcessing is not { } postProcessing
                ? null
                : new Dto.PostProcessing
                {
                    ActionsRan = postProcessing.ActionsRan,
                    ActionsFailed = postProcessing.ActionsFailed,
                    ConvertedTo = postProcessing.ConvertedTo,
                    CopyMoveDestination = postProcessing.CopyMoveDestination,
                    ConvertedDestination = postProcessing.ConvertedDestination,
                    SanitizationDetails = postProcessing.SanitizationDetails is not { } details
                        ? null
                        : new Dto.SanitizationDetails
                        {
                            FailureCategory = details.FailureCategory,
                            Details = details.Details?.ToString(Newtonsoft.Json.Formatting.None)
                        }
                },
            ProgressPercentage = processInfo.ProgressPercentage,
            UserAgent = processInfo.UserAgent,
            Profile = processInfo.Profile,
            Result = processInfo.Result,
            BlockedReason = processInfo.BlockedReason,
            FileTypeSkippedScan = processInfo.FileTypeSkippedScan,
            ProcessingTime = processInfo.ProcessingTime,
            QueueTime = processInfo.QueueTime,
            ResultI = Enum.TryParse<Dto.ResultI>(processInfo.Result, true, out var resultI) ? resultI : null
        };
}

internal static class ScanResultsMapper
{
    /// <summary>
    /// The per-engine results come keyed by engine name; the key becomes the engine's name.
    /// </summary>
    internal static Dto.ScanResults? MapToScanResults(ScanResults? scanResults) => scanResults is null
        ? null
        : new Dto.ScanResults
        {
            ScanDetails = (scanResults.ScanDetails ?? []).Select(engine => new Dto.EngineResult
            {
                EngineName = engine.Key,
                ThreatFound = engine.Value.ThreatFound,
                ScanResultI = engine.Value.ScanResultI,
                DefTime = engine.Value.DefTime,
                ScanTime = engine.Value.ScanTime,
                EngId = engine.Value.EngId,
                WaitTime = engine.Value.WaitTime
            }).ToList(),
            DataId = scanResults.DataId,
            ScanAllResultI = scanResults.ScanAllResultI,
            ScanAllResultA = scanResults.ScanAllResultA,
            StartTime = scanResults.StartTime,
            TotalTime = scanResults.TotalTime,
            TotalAvs = scanResults.TotalAvs,
            TotalDetections = scanResults.TotalDetections,
            ProgressPercentage = scanResults.ProgressPercentage
        };
}

internal static class ExtractedFilesMapper
{
    /// <summary>
    /// The two count fields are copied separately and not checked against each other.
    /// </summary>
    internal static Dto.ExtractedFiles? MapToExtractedFiles(ExtractedFiles? extractedFiles) => extractedFiles is null
        ? null
        : new Dto.ExtractedFiles
        {
            DataId = extractedFiles.DataId,
            ScanResultI = extractedFiles.ScanResultI,
            DetectedBy = extractedFiles.DetectedBy,
            FilesExtractedCount = extractedFiles.FilesExtractedCount,
            TotalExtractedFiles = extractedFiles.TotalExtractedFiles
        };
}

internal static class DlpInfoMapper
{
    /// <summary>
    /// The hits become an object with one DlpInfoHit per category name, as the shared model reads
    /// them; hits that are not a JSON object leave Hits null.
    /// </summary>
    internal static Dto.DlpInfo? MapToDlpInfo(DlpInfo? dlpInfo)
    {
        if (dlpInfo is null) return null;

        // Hits is filled only when the report's Hits is a JObject; Verdict is copied in every
        // case.
        IDictionary<string, object?>? hits = null;
        if (dlpInfo.Hits is JObject hitsObject)
        {
            // ExpandoObject implements IDictionary<string, object?>, so each category added by
            // name becomes a dynamic property of the result. For example, a category named
            // categoryA becomes a property categoryA holding one Dto.DlpInfoHit.
            hits = new ExpandoObject();
            foreach (var category in hitsObject.Properties())
            {
                // Each category's JSON is converted to the report's DlpInfoHit. If that yields
                // null, the entry still exists with a null DisplayName, and a missing hit list
                // becomes an empty list.
                var hit = category.Value.ToObject<DlpInfoHit>();
                hits[category.Name] = new Dto.DlpInfoHit
                {
                    DisplayName = hit?.DisplayName,
                    Hits = hit?.Hits?.Select(h => new Dto.HitEntry
                    {
                        After = h.After,
                        Before = h.Before,
                        Hit = h.Hit,
                        Certainty = h.Certainty,
                        CertaintyScore = h.CertaintyScore,
                        Severity = h.Severity
                    }).ToList() ?? []
                };
            }
        }

        return new Dto.DlpInfo { Hits = hits, Verdict = dlpInfo.Verdict };
    }
}

internal static class VulnerabilityInfoMapper
{
    internal static Dto.VulnerabilityInfo? MapToVulnerabilityInfo(VulnerabilityInfo? vulnerabilityInfo) => vulnerabilityInfo is null
        ? null
        : new Dto.VulnerabilityInfo
        {
            VulnerabilityInfoResult = vulnerabilityInfo.VulnerabilityInfoResult is not { } result
                ? null
                : new Dto.VulnerabilityInfoResult
                {
                    Code = result.Code,
                    Hash = result.Hash,
                    Method = result.Method,
                    TimeStamp = result.TimeStamp,
                    Timing = result.Timing,
                    DetectedProduct = MapToDetectedProduct(result.DetectedProduct)
                }
        };

    /// <summary>
    /// Product, Vendor and VersionData stay null when absent. A null Vulnerabilities list becomes
    /// empty, and each element is passed directly to MapToVulnerability.
    /// </summary>
    private static Dto.DetectedProduct? MapToDetectedProduct(DetectedProduct? product) => product is null
        ? null
        : new Dto.DetectedProduct
        {
            HasVulnerability = product.HasVulnerability,
            IsCurrent = product.IsCurrent,
            Product = product.Product is null ? null : new Dto.Product { Id = product.Product.Id, Name = product.Product.Name },
            RemediationLink = product.RemediationLink,
            Severity = product.Severity,
            SigName = product.SigName,
            Signature = product.Signature,
            Vendor = product.Vendor is null ? null : new Dto.Vendor { Id = product.Vendor.Id, Name = product.Vendor.Name },
            Version = product.Version,
            VersionData = product.VersionData is null
                ? null
                : new Dto.VersionData { CountBehind = product.VersionData.CountBehind, FeedId = product.VersionData.FeedId, Version = product.VersionData.Version },
            Vulnerabilities = (product.Vulnerabilities ?? []).Select(MapToVulnerability).ToList()
        };

    /// <summary>
    /// Expects a non-null vulnerability, because the Select in MapToDetectedProduct passes list
    /// elements straight in and reading a null element throws NullReferenceException.
    /// </summary>
    private static Dto.Vulnerability MapToVulnerability(Vulnerability vulnerability) => new()
    {
        Description = vulnerability.Description,
        Severity = vulnerability.Severity,
        SeverityIndex = vulnerability.SeverityIndex,
        StaticId = vulnerability.StaticId,
        Details = vulnerability.Details is not { } details
            ? null
            : new Dto.VulnerabilityDetails
            {
                Cpe = details.Cpe,
                Cve = details.Cve,
                Cwe = details.Cwe,
                LastModifiedEpoch = details.LastModifiedEpoch,
                PublishedEpoch = details.PublishedEpoch,
                References = details.References ?? [],
                Cvss = details.Cvss is not { } cvss
                    ? null
                    : new Dto.Cvss
                    {
                        AccessComplexity = cvss.AccessComplexity,
                        AccessVector = cvss.AccessVector,
                        Authentication = cvss.Authentication,
                        AvailabilityImpact = cvss.AvailabilityImpact,
                        ConfidentialityImpact = cvss.ConfidentialityImpact,
                        GeneratedOnEpoch = cvss.GeneratedOnEpoch,
                        IntegrityImpact = cvss.IntegrityImpact,
                        Score = cvss.Score,
                        Source = cvss.Source
                    },
                Cvss3 = details.Cvss3 is not { } cvss3
                    ? null
                    : new Dto.Cvss3
                    {
                        AttackComplexity = cvss3.AttackComplexity,
                        AttackVector = cvss3.AttackVector,
                        AvailabilityImpact = cvss3.AvailabilityImpact,
                        BaseScore = cvss3.BaseScore,
                        BaseSeverity = cvss3.BaseSeverity,
                        ConfidentialityImpact = cvss3.ConfidentialityImpact,
                        ExploitabilityScore = cvss3.ExploitabilityScore,
                        ImpactScore = cvss3.ImpactScore,
                        IntegrityImpact = cvss3.IntegrityImpact,
                        PrivilegesRequired = cvss3.PrivilegesRequired,
                        Scope = cvss3.Scope,
                        UserInteraction = cvss3.UserInteraction,
                        VectorString = cvss3.VectorString
                    }
            }
    };
}
