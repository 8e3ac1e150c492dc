/*
 * Combines several technology statuses into one and lists technologies a workflow requires but an
 * instance lacks. The DTO overload casts each item to TechnologyStatus, reuses the enum
 * aggregation, and casts the result back. Its outcome therefore always matches the enum rules.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal class TechnologiesStatusHelper : ITechnologiesStatusHelper
{
	private static string DlpKey = "Proactive DLP";
	private static string DeepCdrKey = "Deep CDR";
	private static string MetascanKey = "Metascan";
	private static string SandboxKey = "Adaptive Sandbox";

	/// <summary>
	/// Examples: [Enabled, Enabled] gives Enabled, [Enabled, Disabled] gives Disabled, and
	/// [Enabled, Unknown] gives Unknown because the Unknown check runs before the all-Enabled
	/// check.
	/// </summary>
	public TechnologyStatus AggregateStatus(IList<TechnologyStatus> statuses)
	{
		// If no statuses provided → return Disabled
		if (!statuses.Any())
			return TechnologyStatus.Disabled;

		// If any is unknown → return Unknown
		if (statuses.Any(s => s == TechnologyStatus.Unknown))
			return TechnologyStatus.Unknown;

		// If all are enabled → return Enabled, otherwise → return Disabled (mixed)
		return statuses.All(s => s == TechnologyStatus.Enabled) ? TechnologyStatus.Enabled : TechnologyStatus.Disabled;
	}

	public TechnologyStatusDto AggregateStatus(IList<TechnologyStatusDto> statuses)
	{
		// Each DTO value is cast straight to the enum, so the two types must line up value for
		// value for the aggregation to mean the same thing.
		var techStatuses = statuses.Select(dto => (TechnologyStatus)dto).ToList();

		return (jalridex.mdss.core.infrastructure.TechnologyStatusDto)AggregateStatus(techStatuses);
	}

	public IEnumerable<string> GetMismatchedTechnologies(WorkflowSupportedTechnologiesDto workflowTechnologies, WorkflowSupportedTechnologiesDto instanceTechnologies)
	{
		var mismatchedTechnologies = new List<string>();

		// A technology counts as mismatched only when the workflow has it ENABLED and the instance
		// has any other status. A technology disabled in the workflow is never reported.
		if (workflowTechnologies.Dlp.Status == TechnologyStatusDto.ENABLED && instanceTechnologies.Dlp.Status != TechnologyStatusDto.ENABLED)
		{
			mismatchedTechnologies.Add(DlpKey);
		}

		if (workflowTechnologies.DeepCdr.Status == TechnologyStatusDto.ENABLED && instanceTechnologies.DeepCdr.Status != TechnologyStatusDto.ENABLED)
		{
			mismatchedTechnologies.Add(DeepCdrKey);
		}

		if (workflowTechnologies.SandBox.Status == TechnologyStatusDto.ENABLED && instanceTechnologies.SandBox.Status != TechnologyStatusDto.ENABLED)
		{
			mismatchedTechnologies.Add(SandboxKey);
		}

		if (workflowTechnologies.Metascan.Status == TechnologyStatusDto.ENABLED && instanceTechnologies.Metascan.Status != TechnologyStatusDto.ENABLED)
		{
			mismatchedTechnologies.Add(MetascanKey);
		}

		// Names come out in the fixed order Proactive DLP, Deep CDR, Adaptive Sandbox, Metascan,
		// and the list is empty when nothing mismatches.
		return mismatchedTechnologies;
	}
}
