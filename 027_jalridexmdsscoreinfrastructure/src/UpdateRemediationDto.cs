/*
 * Update payload with RemediationDto's members except Id, each nullable and optional, so any
 * subset can be supplied.
 */
namespace jalridex.mdss.core.infrastructure
{
    [Serializable]
    public sealed class UpdateRemediationDto
    {
        public string? WorkflowId { get; init; }
        public bool? IsEnabled { get; init; }
        public string? Configuration { get; set; }
        public RemediationType? Type { get; init; }
        public RemediationHandlingType? HandlingType { get; init; }
    }
}
