/*
 * Copies an SBOM result from its REST shape into the domain model, with one small mapper per
 * nested type. Every MapTo method except MapToVulnerabilityCountsFromPackages returns null for
 * null input. Lists are mapped with Select and ToList, so a null list stays null and a null item
 * becomes a null entry. Release dates are parsed from a fixed text format, and each step's
 * VulnerabilityCounts is summed from its packages instead of copied. MapToSbomData is the only
 * entry point, and the rest are private helpers reached through it.
 */
using System.Globalization;

namespace jalridex.mdss.core.infrastructure;

internal static class SbomInfoMapper
{
    /// <summary>
    /// Maps the verdict and the overview report through their own mappers and copies the template
    /// hash.
    /// </summary>
    internal static SbomInfo? MapToSbomData(SbomInfoRest? sbomData)
    {
        return sbomData is null
            ? null
            : new SbomInfo
            {
                FinalVerdict = MapToFinalVerdict(sbomData.FinalVerdict),
                OverviewReport = MapToOverviewReport(sbomData.OverviewReport),
                ResultTemplateHash = sbomData.ResultTemplateHash
            };
    }

    /// <summary>
    /// LicensingPackageCounts and VulnerabilityCounts go through their own null-checking mappers;
    /// the remaining fields are copied.
    /// </summary>
    private static FinalVerdict? MapToFinalVerdict(FinalVerdictRest? sbomFinalVerdict)
    {
        return sbomFinalVerdict is null
            ? null
            : new FinalVerdict
            {
                Blocked = sbomFinalVerdict.Blocked,
                LicensingPackageCounts = MapToLicensingIssues(sbomFinalVerdict.LicensingPackageCounts),
                Severity = sbomFinalVerdict.Severity,
                TotalPackageCount = sbomFinalVerdict.TotalPackageCount,
                Verdict = sbomFinalVerdict.Verdict,
                VulnerabilityCounts = MapToVulnerabilityIssues(sbomFinalVerdict.VulnerabilityCounts)
            };
    }

    /// <summary>
    /// Reused for the final verdict and for each step.
    /// </summary>
    private static LicensingIssues? MapToLicensingIssues(LicensingIssuesRest? sbomLicensingIssues)
    {
        return sbomLicensingIssues is null
            ? null
            : new LicensingIssues
            {
                Allowed = sbomLicensingIssues.Allowed,
                Blocked = sbomLicensingIssues.Blocked,
                Unknown = sbomLicensingIssues.Unknown,
                Unsupported = sbomLicensingIssues.Unsupported
            };
    }

    /// <summary>
    /// Mirrors MapToVulnerabilityCounts field for field but targets VulnerabilityIssues, the type
    /// FinalVerdict uses.
    /// </summary>
    private static VulnerabilityIssues? MapToVulnerabilityIssues(VulnerabilityIssuesRest? sbomVulnerabilityIssues)
    {
        return sbomVulnerabilityIssues is null
            ? null
            : new VulnerabilityIssues
            {
                Critical = sbomVulnerabilityIssues.Critical,
                High = sbomVulnerabilityIssues.High,
                Medium = sbomVulnerabilityIssues.Medium,
                Low = sbomVulnerabilityIssues.Low,
                Unknown = sbomVulnerabilityIssues.Unknown
            };
    }

    private static OverviewReport? MapToOverviewReport(OverviewReportRest? sbomOverviewReport)
    {
        if (sbomOverviewReport is null) return null;

        // A null Steps or Packages list stays null. A null element inside either list becomes a
        // null entry and is not dropped.
        return new OverviewReport
        {
            IsPartialReport = sbomOverviewReport.IsPartialReport,
            OsInfo = MapToOsInfo(sbomOverviewReport.OsInfo),
            ScanMode = sbomOverviewReport.ScanMode,
            Steps = sbomOverviewReport.Steps?.Select(MapToSbomStep).ToList(),
            Packages = sbomOverviewReport.Packages?.Select(MapToSbomPackages).ToList(),
            DependenciesPackageCount = sbomOverviewReport.DependenciesPackageCount,
            DependenciesVulnerabilityTotal = sbomOverviewReport.DependenciesVulnerabilityTotal,
            DependenciesVulnerabilityCounts = MapToVulnerabilityCounts(sbomOverviewReport.DependenciesVulnerabilityCounts)
        };
    }

    private static OsInfo? MapToOsInfo(OsInfoRest? sbomOsInfo)
    {
        return sbomOsInfo is null
            ? null
            : new OsInfo
            {
                OsName = sbomOsInfo.OsName,
                OsVersion = sbomOsInfo.OsVersion
            };
    }

    /// <summary>
    /// Container packages are reached only through steps. ReleaseDate is parsed, while Arch and the
    /// OS fields are copied as text.
    /// </summary>
    private static ContainerPackage? MapToContainerPackage(ContainerPackageRest? containerPackage)
    {
        return containerPackage is null
            ? null
            : new ContainerPackage
            {
                Authors = containerPackage.Authors,
                ReleaseDate = ParseReleaseDate(containerPackage.ReleaseDate),
                Ecosystem = containerPackage.Ecosystem,
                Group = containerPackage.Group,
                Licenses = MapToLicenses(containerPackage.Licenses),
                PackageName = containerPackage.PackageName,
                PackageVersion = containerPackage.PackageVersion,
                VulnerabilityCounts = MapToVulnerabilityCounts(containerPackage.VulnerabilityCounts),
                Vulnerabilities = containerPackage.Vulnerabilities?.Select(MapToSbomVulnerability).ToList(),
                Dependencies = containerPackage.Dependencies?.Select(MapToDependencies).ToList(),
                Arch = containerPackage.Arch,
                OsName = containerPackage.OsName,
                OsVersion = containerPackage.OsVersion,
            };
    }
    
    /// <summary>
    /// Serves package, dependency and overview counts and copies them as given; step totals are
    /// computed separately by MapToVulnerabilityCountsFromPackages.
    /// </summary>
    private static VulnerabilityCounts? MapToVulnerabilityCounts(VulnerabilityCountsRest? vulnerabilityCounts)
    {
        return vulnerabilityCounts is null
            ? null
            : new VulnerabilityCounts
            {
                Critical = vulnerabilityCounts.Critical,
                High = vulnerabilityCounts.High,
                Medium = vulnerabilityCounts.Medium,
                Low = vulnerabilityCounts.Low,
                Unknown = vulnerabilityCounts.Unknown
            };
    }

    /// <summary>
    /// Cwes is materialized into a new list, while FixedVersions is assigned as is.
    /// </summary>
    private static SbomVulnerability? MapToSbomVulnerability(SbomVulnerabilityRest? sbomVulnerability)
    {
        return sbomVulnerability is null
            ? null
            : new SbomVulnerability
            {
                Id = sbomVulnerability.Id,
                Cwes = sbomVulnerability.Cwes?.ToList(),
                Severity = sbomVulnerability.Severity,
                Source = sbomVulnerability.Source,
                FixedVersions = sbomVulnerability.FixedVersions
            };
    }

    /// <summary>
    /// Dependencies carry their own vulnerability list and counts, mapped with the same helpers as
    /// packages.
    /// </summary>
    private static Dependency? MapToDependencies(DependencyRest? dependency)
    {
        return dependency is null
            ? null
            : new Dependency
            {
                Ecosystem = dependency.Ecosystem,
                Vulnerabilities = dependency.Vulnerabilities?.Select(MapToSbomVulnerability).ToList(),
                VulnerabilityCounts = MapToVulnerabilityCounts(dependency.VulnerabilityCounts),
                Group = dependency.Group,
                PackageName = dependency.PackageName,
                PackageVersion = dependency.PackageVersion
            };
    }

    /// <summary>
    /// The step's VulnerabilityCount is copied, but VulnerabilityCounts is recomputed from the REST
    /// packages. A null package list is treated as empty, so that value is never null.
    /// </summary>
    private static SbomStep? MapToSbomStep(SbomStepRest? sbomStep)
    {
        return sbomStep is null
            ? null
            : new SbomStep
            {
                Command = sbomStep.Command,
                LicenseStatus = sbomStep.LicenseStatus,
                LicensingPackageCounts = MapToLicensingIssues(sbomStep.LicensingPackageCounts),
                Packages = sbomStep.Packages?.Select(MapToContainerPackage).ToList(),
                Step = sbomStep.Step,
                Sha256 = sbomStep.Sha256,
                Severity = sbomStep.Severity,
                VulnerabilityCount = sbomStep.VulnerabilityCount,
                VulnerabilityCounts = MapToVulnerabilityCountsFromPackages(sbomStep.Packages ?? [])
            };
    }

    /// <summary>
    /// Sums each severity across the packages and skips those whose VulnerabilityCounts is null.
    /// For example, packages with Critical 1 and 2 and High 0 and 3 give Critical 3 and High 3. An
    /// empty list returns the fresh instance unchanged.
    /// </summary>
    private static VulnerabilityCounts MapToVulnerabilityCountsFromPackages(IEnumerable<ContainerPackageRest> packages)
    {
        var result = new VulnerabilityCounts();

        foreach (var package in packages.Where(e => e.VulnerabilityCounts is not null).Select(e => e.VulnerabilityCounts))
        {
            // The null-forgiving operator holds because the Where above drops null counts.
            result.Critical += package!.Critical;
            result.High += package.High;
            result.Medium += package.Medium;
            result.Low += package.Low;
            result.Unknown += package.Unknown;
        }

        return result;
    }

    /// <summary>
    /// Source-code packages mirror container packages but carry Target and no architecture or OS
    /// fields.
    /// </summary>
    private static SourceCodePackage? MapToSbomPackages(SourceCodePackageRest? sourceCodePackage)
    {
        return sourceCodePackage is null
            ? null
            : new SourceCodePackage
            {
                Authors = sourceCodePackage.Authors,
                ReleaseDate = ParseReleaseDate(sourceCodePackage.ReleaseDate),
                Ecosystem = sourceCodePackage.Ecosystem,
                Group = sourceCodePackage.Group,
                Licenses = MapToLicenses(sourceCodePackage.Licenses),
                PackageName = sourceCodePackage.PackageName,
                PackageVersion = sourceCodePackage.PackageVersion,
                Target = sourceCodePackage.Target,
                Vulnerabilities = sourceCodePackage.Vulnerabilities?.Select(MapToSbomVulnerability).ToList(),
                VulnerabilityCounts = MapToVulnerabilityCounts(sourceCodePackage.VulnerabilityCounts),
                Dependencies = sourceCodePackage.Dependencies?.Select(MapToDependencies).ToList()
            };
    }

    /// <summary>
    /// Only each license Id is kept. Unlike the other collections in this mapper, a null Allowed or
    /// Blocked list becomes an empty list, not null.
    /// </summary>
    private static Licenses? MapToLicenses(LicensesRest? licenses)
    {
        return licenses is null
            ? null
            : new Licenses
            {
                Allowed =
                [
                    .. (licenses.Allowed ?? []).Select(x => new LicenseInfo { Id = x.Id })
                ],
                Blocked =
                [
                    .. (licenses.Blocked ?? []).Select(x => new LicenseInfo { Id = x.Id })
                ]
            };
    }

    /// <summary>
    /// Accepts only the exact pattern MMM dd, yyyy with invariant-culture month abbreviations.
    /// Null, blank or non-matching text gives null instead of throwing.
    /// </summary>
    private static DateTime? ParseReleaseDate(string? releaseDate)
    {
        return string.IsNullOrWhiteSpace(releaseDate)
               || !DateTime.TryParseExact(
                   releaseDate,
                   "MMM dd, yyyy",
                   CultureInfo.InvariantCulture,
                   DateTimeStyles.None,
                   out var parsedDate)
            ? null
            : parsedDate;
    }
}
