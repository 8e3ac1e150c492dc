/*
 * Tests the scan-result mappers and the file-blocking rule. SBOM step vulnerability counts are
 * summed from the step's packages, and package release dates parse only in one exact format.
 * Extracted-file data is mapped, and the blocking strategy decides whether a vulnerable file is
 * blocked.
 */
using jalridex.mdss.core.infrastructure;
using Xunit;

namespace jalridex.mdss.core.infrastructure.Tests;

public class ScanResultTests
{
    /// <summary>
    /// Every package built here sets Low to 1, so summing Low counts these packages.
    /// </summary>
    private static ContainerPackageRest Package(int critical, string? releaseDate = null) =>
        new() { ReleaseDate = releaseDate, VulnerabilityCounts = new VulnerabilityCountsRest { Critical = critical, Low = 1 } };

    [Fact]
    public void SbomStepCounts_AreSummedOverItsPackages()
    {
        // Critical sums to 1+2+0=3 and Low to 1+1+0=2, since the bare package has no counts. All
        // three packages are kept in the step.
        var rest = new SbomInfoRest
        {
            OverviewReport = new OverviewReportRest
            {
                Steps = [new SbomStepRest { Packages = [Package(1), Package(2), new ContainerPackageRest()] }]
            }
        };

        var step = SbomInfoMapper.MapToSbomData(rest)!.OverviewReport!.Steps!.Single();

        Assert.Equal(3, step.VulnerabilityCounts.Critical);
        Assert.Equal(2, step.VulnerabilityCounts.Low);
        Assert.Equal(3, step.Packages!.Count);
    }

    [Fact]
    public void PackageReleaseDate_IsParsedOnlyInItsExactFormat()
    {
        // The first date has a two-digit day and parses; the second has a single-digit day, fails
        // the format and gives null.
        var rest = new SbomInfoRest
        {
            OverviewReport = new OverviewReportRest { Steps = [new SbomStepRest { Packages = [Package(0, "Mar 05, 2021"), Package(0, "Mar 5, 2021")] }] }
        };

        var packages = SbomInfoMapper.MapToSbomData(rest)!.OverviewReport!.Steps![0].Packages!;

        Assert.Equal(new DateTime(2021, 3, 5), packages[0].ReleaseDate);
        Assert.Null(packages[1].ReleaseDate);
    }

    [Fact]
    public void ExtractedFiles_AreCopiedAndCountTowardsHasExtractedFiles()
    {
        // Two extracted files make HasExtractedFiles true, and a null input maps to null.
        var mapped = ExtractedFilesMapper.MapToExtractedFiles(new ExtractedFilesRest { DataId = "d", FilesExtractedCount = 2, ScanResultI = 1 });

        Assert.True(new CoreScanResultDto { DataId = "d", ExtractedFiles = mapped }.HasExtractedFiles());
        Assert.Null(ExtractedFilesMapper.MapToExtractedFiles(null));
    }

    [Theory]
    [InlineData(FileBlockingStrategy.Strict, false)]
    [InlineData(FileBlockingStrategy.Configurable, true)]
    public void VulnerableFile_IsBlockedOnlyByConfigurableStrategy(FileBlockingStrategy strategy, bool blocked)
    {
        // Only the strategy varies between cases. The scan result is Allowed but the file has a
        // vulnerability, and the configurable strategy is set to treat such files as blocked, so
        // only Configurable blocks it.
        var workflow = new WorkflowDto
        {
            Id = "w", Name = "w", IsIdentityScanningEnabled = false, Filters = new FiltersDto(), Remediations = [],
            FileDefinition = new FileDefinitionDto
            {
                BlockingStrategy = strategy,
                ConfigurableBlockingStrategy = new ConfigurableBlockingStrategyDto { ShouldTreatFilesWithVulnerabilitiesAsBlocked = true }
            }
        };
        var file = new FileDto
        {
            ScanResult = new CoreScanResultDto
            {
                DataId = "d",
                ProcessInfo = new ProcessInfo { UserAgent = "", Profile = "", BlockedReason = "", Result = "Allowed" },
                VulnerabilityInfo = new VulnerabilityInfo
                {
                    VulnerabilityInfoResult = new VulnerabilityInfoResult
                    {
                        Hash = "h", TimeStamp = "t",
                        DetectedProduct = new DetectedProduct { HasVulnerability = true, RemediationLink = "", Severity = "", SigName = "", Version = "", Vulnerabilities = [] }
                    }
                }
            }
        };

        Assert.Equal(blocked, file.IsBlocked(workflow));
    }
}
