using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.scanning;

/// <summary>
/// Serialized workflow settings that are sent along with a scan.
/// </summary>
[Serializable]
public sealed class WorkflowDto
{
    public required string Id { get; set; }

    /// <summary>
    /// Represent a rules.
    /// </summary>
    public required IEnumerable<string> Rules { get; init; }

    public string? UserAgent { get; set; }

    /// <summary>
    /// Represent a isIdentityScanningEnabled.
    /// </summary>
    public required bool IsIdentityScanningEnabled { get; set; }

    /// <summary>
    /// Represent a scanProcessFlow configuration.
    /// </summary>
    public required ScanProcessFlowDto ScanProcessFlow { get; set; }
}
