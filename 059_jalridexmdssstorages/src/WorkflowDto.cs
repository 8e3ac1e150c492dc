namespace jalridex.mdss.storages;

/// <summary>
/// Represents a workflow containing identification and rules.
/// </summary>
[Serializable]
public sealed class WorkflowDto
{
    /// <summary>
    /// Id can be reassigned after creation, but Rules is init-only.
    /// </summary>
    public required string Id { get; set; }
    public required IEnumerable<string> Rules { get; init; }
    public string? UserAgent { get; set; }
}
