/*
 * Entity for one remediation attached to a workflow: its type, handling type, enabled flag and a
 * Configuration string, along with audit and tenant fields.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class Remediation : IAuditable, IMultiTenant
{
	public required string Id { get; init; }
	public required string WorkflowId { get; init; }
	public required bool IsEnabled { get; init; }
	/// <summary>
	/// Configuration is the only required member that can still be changed after creation; the
	/// other required members are init-only.
	/// </summary>
	public required string Configuration { get; set; }
	public required RemediationType Type { get; init; }
	public required RemediationHandlingType HandlingType { get; init; }

	public DateTime? CreatedAt { get; set; }

	public DateTime? LastUpdated { get; set; }

	public string? TenantId { get; init; }

	public Workflow Workflow { get; init; }
}
