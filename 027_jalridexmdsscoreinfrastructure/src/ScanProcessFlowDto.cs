namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// WithScanning is 0 and the default.
/// </summary>
public enum ScanProcessFlowDto
{
    WithScanning,
    WithoutScanning,
    DiscoveryOnly = WithoutScanning,
    Sanitization = 10,
    MoveThenDropAccessibility,
}
