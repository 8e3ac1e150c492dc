/*
 * Entity holding one workflow's size and date bounds. It is linked one-to-one to its Workflow
 * through WorkflowId and stored by the mapping in FiltersEntityTypeConfiguration.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class Filters : IAuditable, IMultiTenant
{
	/// <summary>
	/// Default upper size bound. The mapping class repeats the same literal as its column default,
	/// so the two must change together.
	/// </summary>
	private const long DefaultMaxSize = 109951162777600;
	public required string Id { get; init; }

	public required string WorkflowId { get; init; }
	public long MinimumSize { get; init; }
	public long MaximumSize { get; init; } = DefaultMaxSize;
	public DateTime MinimumDateTime { get; init; } = DateTime.MinValue;
	public DateTime MaximumDateTime { get; init; } = DateTime.MaxValue;
	public DateTime? CreatedAt { get; set; }

	public DateTime? LastUpdated { get; set; }

	public string? TenantId { get; init; }

	public Workflow Workflow { get; init; }
}
