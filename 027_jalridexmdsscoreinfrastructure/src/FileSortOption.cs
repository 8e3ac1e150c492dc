/*
 * Field by which file listings can be sorted.
 */
namespace jalridex.mdss.core.infrastructure;

public enum FileSortOption
{
    DiscoveryStarted,
    ScanId,
    ProcessingState,
    Result,
    ScanAllResultI,
    ScanResultICount,
    VulnerabilityCount,
    SandboxVerdict
}
