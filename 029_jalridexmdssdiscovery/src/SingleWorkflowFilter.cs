namespace jalridex.mdss.discovery;

/// <summary>
/// An empty filter, with no WorkflowId and no flags, means searching for the default workflow.
/// </summary>
[Serializable]
public sealed class SingleWorkflowFilter
{
    /// <summary>
    /// If the workflow Id isn't provided, then the condition of <code>r => r.IsDefault</code> is automatically added because it should search for a default workflow instead.
    /// If you also don't want to search for the default workflow, then add <code>ShouldGetDefault</code>
    /// </summary>
    public string? WorkflowId { get; set; }

    /// <summary>
    /// Should this query get the default workflow, to merge the scan workflow through condition <code>r => r.IsDefault</code> with or
    /// </summary>
    public bool ShouldGetDefault { get; set; }
    /// <summary>
    /// Should get first workflow found
    /// </summary>
    public bool ShouldGetFirst { get; set; }
}
