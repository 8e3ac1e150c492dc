/*
 * Stored remediation linked to a workflow by WorkflowId; Type and HandlingType together select its
 * ObjectActionType.
 */
namespace jalridex.mdss.core.infrastructure
{
    [Serializable]
    public sealed class RemediationDto
    {
        public required string Id { get; init; }
        public required string WorkflowId { get; init; }
        public required bool IsEnabled { get; init; }
        public required string Configuration { get; set; }
        public required RemediationType Type { get; init; }
        public required RemediationHandlingType HandlingType { get; init; }
    }
}
