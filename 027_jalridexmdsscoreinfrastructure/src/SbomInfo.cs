/*
 * Plain data types for the SBOM part of a scan result, nested from SbomInfo downward. A final
 * verdict holds licensing and vulnerability tallies. An overview report holds build steps and
 * container and source-code packages, with their dependencies, vulnerabilities and licenses. Most
 * references and lists are nullable, so any level may be absent.
 */
namespace jalridex.mdss.core.infrastructure;

// Software bill of materials part of a scan result, as SbomInfoMapper builds it.

public sealed class SbomInfo
{
    public FinalVerdict? FinalVerdict { get; set; }
    public OverviewReport? OverviewReport { get; set; }
    public string? ResultTemplateHash { get; set; }
}

public sealed class FinalVerdict
{
    /// <summary>
    /// Verdict is a plain int and Severity a plain string; neither is tied to an enum here.
    /// </summary>
    public bool Blocked { get; set; }
    public LicensingIssues? LicensingPackageCounts { get; set; }
    public string? Severity { get; set; }
    public int TotalPackageCount { get; set; }
    public int Verdict { get; set; }
    public VulnerabilityIssues? VulnerabilityCounts { get; set; }
}

public sealed class LicensingIssues
{
    public int Allowed { get; set; }
    public int Blocked { get; set; }
    public int Unknown { get; set; }
    public int Unsupported { get; set; }
}

/// <summary>
/// Has the same five fields as VulnerabilityCounts but is a separate type, so one cannot be
/// assigned to the other without copying. Only FinalVerdict uses this type.
/// </summary>
public sealed class VulnerabilityIssues
{
    public int Critical { get; set; }
    public int High { get; set; }
    public int Medium { get; set; }
    public int Low { get; set; }
    public int Unknown { get; set; }
}

/// <summary>
/// Used by steps, packages, dependencies and the report's dependency totals.
/// </summary>
public sealed class VulnerabilityCounts
{
    public int Critical { get; set; }
    public int High { get; set; }
    public int Medium { get; set; }
    public int Low { get; set; }
    public int Unknown { get; set; }
}

public sealed class OverviewReport
{
    public bool IsPartialReport { get; set; }
    public OsInfo? OsInfo { get; set; }
    public string? ScanMode { get; set; }
    /// <summary>
    /// Steps hold ContainerPackage lists, while the report's own Packages are SourceCodePackage, so
    /// the two kinds of package stay in separate lists.
    /// </summary>
    public List<SbomStep>? Steps { get; set; }
    public List<SourceCodePackage>? Packages { get; set; }
    public int DependenciesPackageCount { get; set; }
    public int DependenciesVulnerabilityTotal { get; set; }
    public VulnerabilityCounts? DependenciesVulnerabilityCounts { get; set; }
}

public sealed class OsInfo
{
    public string? OsName { get; set; }
    public string? OsVersion { get; set; }
}

public sealed class SbomStep
{
    public string? Command { get; set; }
    public string? LicenseStatus { get; set; }
    public LicensingIssues? LicensingPackageCounts { get; set; }
    public List<ContainerPackage>? Packages { get; set; }
    public int Step { get; set; }
    public string? Sha256 { get; set; }
    public string? Severity { get; set; }
    public int VulnerabilityCount { get; set; }
    /// <summary>
    /// Initialized to a new instance, so unlike the package counts it starts non-null.
    /// </summary>
    public VulnerabilityCounts VulnerabilityCounts { get; set; } = new();
}

/// <summary>
/// Fields shared by the packages of a container layer and of source code.
/// </summary>
public abstract class SbomPackage
{
    public string? Authors { get; set; }
    public DateTime? ReleaseDate { get; set; }
    public string? Ecosystem { get; set; }
    public string? Group { get; set; }
    public Licenses? Licenses { get; set; }
    public string? PackageName { get; set; }
    public string? PackageVersion { get; set; }
    public VulnerabilityCounts? VulnerabilityCounts { get; set; }
    public List<SbomVulnerability>? Vulnerabilities { get; set; }
    /// <summary>
    /// Dependency objects carry no nested dependencies, authors, release date or licenses, so this
    /// tree is one level deep.
    /// </summary>
    public List<Dependency>? Dependencies { get; set; }
}

public sealed class ContainerPackage : SbomPackage
{
    public string? Arch { get; set; }
    public string? OsName { get; set; }
    public string? OsVersion { get; set; }
}

public sealed class SourceCodePackage : SbomPackage
{
    public string? Target { get; set; }
}

public sealed class Dependency
{
    public string? Ecosystem { get; set; }
    public string? Group { get; set; }
    public string? PackageName { get; set; }
    public string? PackageVersion { get; set; }
    public VulnerabilityCounts? VulnerabilityCounts { get; set; }
    public List<SbomVulnerability>? Vulnerabilities { get; set; }
}

public sealed class SbomVulnerability
{
    public string? Id { get; set; }
    public List<string>? Cwes { get; set; }
    public string? Severity { get; set; }
    public string? Source { get; set; }
    public IEnumerable<string>? FixedVersions { get; set; }
}

public sealed class Licenses
{
    /// <summary>
    /// Both lists start empty, not null.
    /// </summary>
    public List<LicenseInfo> Allowed { get; set; } = [];
    public List<LicenseInfo> Blocked { get; set; } = [];
}

public sealed class LicenseInfo
{
    public string? Id { get; set; }
}
