/*
 * Carries an optional workflow id and two optional flags for picking one workflow.
 */
namespace jalridex.mdss.workflowmanager.service;

[Serializable]
internal sealed class SingleWorkflowFilter
{
    public string? WorkflowId { get; set; }
    public bool? ShouldGetDefault { get; set; }
    public bool? ShouldGetFirst { get; set; }
}
