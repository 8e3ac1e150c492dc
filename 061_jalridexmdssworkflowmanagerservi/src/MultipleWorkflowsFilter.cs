/*
 * Carries one optional scan pool id for selecting several workflows.
 */
namespace jalridex.mdss.workflowmanager.service;

[Serializable]
internal sealed class MultipleWorkflowsFilter
{
    public string? ScanPoolId { get; set; }
}
