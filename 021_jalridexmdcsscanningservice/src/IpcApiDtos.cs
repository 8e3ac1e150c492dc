namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Dto class that encapsulates filters for finding a specific workflow
/// </summary>
[System.Serializable]
public sealed class SingleWorkflowFilter
{
    /// <summary>
    /// Workflow id
    /// </summary>
    public string WorkflowId { get; set; }
}

/// <summary>
/// Response returned for finding a specific workflow
/// </summary>
[System.Serializable]
public sealed class GetSingleWorkflowResponse : jalridex.mdss.eventbus.common.RpcResponse
{
    /// <summary>
    /// Workflow
    /// </summary>
    public WorkflowDto Workflow { get; set; }
}
