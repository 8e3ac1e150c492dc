/*
 * Deserialization targets that mirror the report's nesting. DlpInfoRest holds per-category hits,
 * each category shaped as a DlpInfoHitRest with HitEntryRest entries. ExtractedFilesRest carries
 * extraction counts. SbomInfoRest holds a final verdict and an overview report whose steps list
 * container packages and whose own list holds source-code packages. Both package kinds share
 * SbomPackageRest, which links licenses, vulnerabilities and dependencies. System.Text.Json binds
 * fields only by the JsonPropertyName strings: renaming a C# property changes nothing, but editing
 * an attribute string stops that field from binding.
 */
using System.Text.Json.Serialization;

namespace jalridex.mdss.core.infrastructure;

// Parts of the scanning engine's JSON scan report (snake_case fields) that the mappers read.

public sealed class DlpInfoRest
{
    /// <summary>
    /// Category name to hit list, read as raw JSON because the category names vary.
    /// </summary>
    [JsonPropertyName("hits")] public object? Hits { get; set; }
    /// <summary>
    /// Nullable, so a report without this field leaves null rather than 0.
    /// </summary>
    [JsonPropertyName("verdict")] public long? Verdict { get; set; }
}

/// <summary>
/// Binding target for one category's value from DlpInfoRest.Hits; that property is typed object, so
/// the serializer never reaches this class from there and it has to be bound from the raw value
/// separately.
/// </summary>
public sealed class DlpInfoHitRest
{
    [JsonPropertyName("display_name")] public string? DisplayName { get; set; }
    [JsonPropertyName("hits")] public List<HitEntryRest>? Hits { get; set; }
}

public sealed class HitEntryRest
{
    [JsonPropertyName("after")] public string After { get; set; }
    [JsonPropertyName("before")] public string Before { get; set; }
    [JsonPropertyName("hit")] public string Hit { get; set; }
    [JsonPropertyName("certainty")] public string Certainty { get; set; }
    /// <summary>
    /// Not nullable, so a missing field gives 0 and cannot be told apart from a real zero score.
    /// </summary>
    [JsonPropertyName("certainty_score")] public long CertaintyScore { get; set; }
    /// <summary>
    /// JsonStringEnumConverter maps the JSON text onto a HitEntrySeverityRest member by name, so a
    /// severity string that matches no member makes deserialization fail.
    /// </summary>
    [JsonPropertyName("severity"), JsonConverter(typeof(JsonStringEnumConverter))] public HitEntrySeverityRest Severity { get; set; }
}

/// <summary>
/// Every count is nullable and stays null when its field is absent; DataId is the only member
/// declared non-nullable.
/// </summary>
public sealed class ExtractedFilesRest
{
    [JsonPropertyName("data_id")] public string DataId { get; set; }
    [JsonPropertyName("scan_result_i")] public int? ScanResultI { get; set; }
    [JsonPropertyName("detected_by")] public int? DetectedBy { get; set; }
    [JsonPropertyName("files_extracted_count")] public int? FilesExtractedCount { get; set; }
    [JsonPropertyName("total_extracted_files")] public int? TotalExtractedFiles { get; set; }
}

public sealed class SbomInfoRest
{
    /// <summary>
    /// Both parts are nullable, so a report may carry a verdict without an overview, or the
    /// reverse.
    /// </summary>
    [JsonPropertyName("final_verdict")] public FinalVerdictRest? FinalVerdict { get; set; }
    [JsonPropertyName("overview_report")] public OverviewReportRest? OverviewReport { get; set; }
    [JsonPropertyName("result_template_hash")] public string? ResultTemplateHash { get; set; }
}

public sealed class FinalVerdictRest
{
    [JsonPropertyName("blocked")] public bool Blocked { get; set; }
    /// <summary>
    /// Licensing counts use LicensingIssuesRest, the same type each SbomStepRest uses for its own
    /// counts.
    /// </summary>
    [JsonPropertyName("licensing_package_counts")] public LicensingIssuesRest? LicensingPackageCounts { get; set; }
    [JsonPropertyName("severity")] public string? Severity { get; set; }
    [JsonPropertyName("total_package_count")] public int TotalPackageCount { get; set; }
    [JsonPropertyName("verdict")] public int Verdict { get; set; }
    [JsonPropertyName("vulnerability_counts")] public VulnerabilityIssuesRest? VulnerabilityCounts { get; set; }
}

public sealed class LicensingIssuesRest
{
    [JsonPropertyName("allowed")] public int Allowed { get; set; }
    [JsonPropertyName("blocked")] public int Blocked { get; set; }
    [JsonPropertyName("unknown")] public int Unknown { get; set; }
    [JsonPropertyName("unsupported")] public int Unsupported { get; set; }
}

/// <summary>
/// Same five JSON fields as VulnerabilityCountsRest, but a separate C# type: the final verdict uses
/// this one, while packages, dependencies and the overview's dependency totals use the other, so
/// values cannot be passed between them without copying.
/// </summary>
public sealed class VulnerabilityIssuesRest
{
    [JsonPropertyName("critical")] public int Critical { get; set; }
    [JsonPropertyName("high")] public int High { get; set; }
    [JsonPropertyName("medium")] public int Medium { get; set; }
    [JsonPropertyName("low")] public int Low { get; set; }
    [JsonPropertyName("unknown")] public int Unknown { get; set; }
}

public sealed class VulnerabilityCountsRest
{
    [JsonPropertyName("critical")] public int Critical { get; set; }
    [JsonPropertyName("high")] public int High { get; set; }
    [JsonPropertyName("medium")] public int Medium { get; set; }
    [JsonPropertyName("low")] public int Low { get; set; }
    [JsonPropertyName("unknown")] public int Unknown { get; set; }
}

public sealed class OverviewReportRest
{
    /// <summary>
    /// A missing field binds as false, so a report is treated as complete unless it says otherwise.
    /// </summary>
    [JsonPropertyName("is_partial_report")] public bool IsPartialReport { get; set; }
    [JsonPropertyName("os_info")] public OsInfoRest? OsInfo { get; set; }
    [JsonPropertyName("scan_mode")] public string? ScanMode { get; set; }
    /// <summary>
    /// Steps hold ContainerPackageRest lists while Packages holds SourceCodePackageRest, so the
    /// concrete package type depends on where in the overview it appears.
    /// </summary>
    [JsonPropertyName("steps")] public List<SbomStepRest>? Steps { get; set; }
    [JsonPropertyName("packages")] public List<SourceCodePackageRest>? Packages { get; set; }
    [JsonPropertyName("dependencies_package_count")] public int DependenciesPackageCount { get; set; }
    [JsonPropertyName("dependencies_vulnerability_total")] public int DependenciesVulnerabilityTotal { get; set; }
    [JsonPropertyName("dependencies_vulnerability_counts")] public VulnerabilityCountsRest? DependenciesVulnerabilityCounts { get; set; }
}

public sealed class OsInfoRest
{
    [JsonPropertyName("os_name")] public string? OsName { get; set; }
    [JsonPropertyName("os_version")] public string? OsVersion { get; set; }
}

public sealed class SbomStepRest
{
    [JsonPropertyName("command")] public string? Command { get; set; }
    [JsonPropertyName("license_status")] public string? LicenseStatus { get; set; }
    [JsonPropertyName("licensing_package_counts")] public LicensingIssuesRest? LicensingPackageCounts { get; set; }
    [JsonPropertyName("packages")] public List<ContainerPackageRest>? Packages { get; set; }
    [JsonPropertyName("step")] public int Step { get; set; }
    [JsonPropertyName("sha256")] public string? Sha256 { get; set; }
    [JsonPropertyName("severity")] public string? Severity { get; set; }
    [JsonPropertyName("vulnerability_count")] public int VulnerabilityCount { get; set; }
}

/// <summary>
/// Fields shared by both package kinds; because the class is abstract, the serializer binds it only
/// through the concrete types that the step and overview lists name.
/// </summary>
public abstract class SbomPackageRest
{
    [JsonPropertyName("authors")] public string? Authors { get; set; }
    /// <summary>
    /// "MMM dd, yyyy", e.g. "Mar 05, 2021".
    /// </summary>
    [JsonPropertyName("release_date")] public string? ReleaseDate { get; set; }
    [JsonPropertyName("ecosystem")] public string? Ecosystem { get; set; }
    [JsonPropertyName("group")] public string? Group { get; set; }
    [JsonPropertyName("licenses")] public LicensesRest? Licenses { get; set; }
    [JsonPropertyName("package_name")] public string? PackageName { get; set; }
    [JsonPropertyName("package_version")] public string? PackageVersion { get; set; }
    [JsonPropertyName("vulnerability_counts")] public VulnerabilityCountsRest? VulnerabilityCounts { get; set; }
    [JsonPropertyName("vulnerabilities")] public List<SbomVulnerabilityRest>? Vulnerabilities { get; set; }
    [JsonPropertyName("dependencies")] public List<DependencyRest>? Dependencies { get; set; }
}

public sealed class ContainerPackageRest : SbomPackageRest
{
    [JsonPropertyName("arch")] public string? Arch { get; set; }
    [JsonPropertyName("os_name")] public string? OsName { get; set; }
    [JsonPropertyName("os_version")] public string? OsVersion { get; set; }
}

public sealed class SourceCodePackageRest : SbomPackageRest
{
    [JsonPropertyName("target")] public string? Target { get; set; }
}

/// <summary>
/// Repeats a package's identity and vulnerability fields but has no licenses or dependencies of its
/// own, so the dependency tree stops one level below a package.
/// </summary>
public sealed class DependencyRest
{
    [JsonPropertyName("ecosystem")] public string? Ecosystem { get; set; }
    [JsonPropertyName("group")] public string? Group { get; set; }
    [JsonPropertyName("package_name")] public string? PackageName { get; set; }
    [JsonPropertyName("package_version")] public string? PackageVersion { get; set; }
    [JsonPropertyName("vulnerability_counts")] public VulnerabilityCountsRest? VulnerabilityCounts { get; set; }
    [JsonPropertyName("vulnerabilities")] public List<SbomVulnerabilityRest>? Vulnerabilities { get; set; }
}

public sealed class SbomVulnerabilityRest
{
    [JsonPropertyName("id")] public string? Id { get; set; }
    /// <summary>
    /// Bound as IEnumerable, which System.Text.Json fills with a list; FixedVersions below behaves
    /// the same way.
    /// </summary>
    [JsonPropertyName("cwes")] public IEnumerable<string>? Cwes { get; set; }
    [JsonPropertyName("severity")] public string? Severity { get; set; }
    [JsonPropertyName("source")] public string? Source { get; set; }
    [JsonPropertyName("fixed_versions")] public IEnumerable<string>? FixedVersions { get; set; }
}

/// <summary>
/// Only the allowed and blocked lists are read, and each entry keeps just its id.
/// </summary>
public sealed class LicensesRest
{
    [JsonPropertyName("allowed")] public List<LicenseInfoRest>? Allowed { get; set; }
    [JsonPropertyName("blocked")] public List<LicenseInfoRest>? Blocked { get; set; }
}

public sealed class LicenseInfoRest
{
    [JsonPropertyName("id")] public string? Id { get; set; }
}
