/*
 * Input for creating a remediation; it has the same members as RemediationDto, but Id is optional
 * here.
 */
namespace jalridex.mdss.core.infrastructure
{
    [Serializable]
    public class AddRemediationDto
    {
        public string? Id { get; init; }
        public required string WorkflowId { get; init; }
        public required bool IsEnabled { get; init; }
        /// <summary>
        /// Configuration is the only member settable after initialization.
        /// </summary>
        public required string Configuration { get; set; }
        public required RemediationType Type { get; init; }
        public required RemediationHandlingType HandlingType { get; init; }
    }
}
