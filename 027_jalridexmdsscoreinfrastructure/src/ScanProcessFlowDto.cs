/*
 * Chooses how a scan handles discovered files, with aliases sharing values.
 */
namespace jalridex.mdss.core.infrastructure;

public enum ScanProcessFlowDto
{
    WithScanning,
    WithoutScanning,
    DiscoveryOnly = WithoutScanning,
    MetadataCustomsScan = 2,
    Sanitization = 10,
    /// <summary>
    /// MoveThenDropAccessibility follows Sanitization as 11.
    /// </summary>
    MoveThenDropAccessibility,
    // Names the workflow manager (061) uses.
    Concurrent = WithScanning, Inspection = WithScanning, NoScan = 20, None = NoScan,
}
