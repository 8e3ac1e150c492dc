/*
 * Workflow payload with an ID, size and date filters, optional remediations and an optional scan
 * process flow.
 */
namespace jalridex.mdss.discovery;

[Serializable]
public sealed class WorkflowMessage
{
    public required string Id { get; set; }
    public required FiltersDto Filters { get; init; }
    public IEnumerable<RemediationMessage>? Remediations { get; init; }
    public ScanProcessFlowMessage? ScanProcessFlow { get; init; }
}

[Serializable]
public sealed class FiltersDto
{
    /// <summary>
    /// Upper size bound used when MaximumSize is not set. A default filter therefore starts at
    /// sizes 0 up to this value and dates across DateTime's whole range.
    /// </summary>
    private const long DefaultMaxSize = 109951162777600;
    public long MinimumSize { get; set; }
    public long MaximumSize { get; set; } = DefaultMaxSize;
    public DateTime MinimumDateTime { get; set; } = DateTime.MinValue;
    public DateTime MaximumDateTime { get; set; } = DateTime.MaxValue;
}

[Serializable]
public sealed class RemediationMessage
{
    /// <summary>
    /// Each remediation carries its configuration as a string, an enabled flag and a type, all
    /// required and set once.
    /// </summary>
    public required string Configuration { get; init; }
    public required bool IsEnabled { get; init; }
    public required RemediationTypeMessage Type { get; init; }
}
