/*
 * Holds per-scan flags. Id, scan type and report choice are fixed at construction, and two
 * settable flags record whether scan statistics and workflow remediations have arrived.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class StatisticsTracker
{
	public StatisticsTracker(string scanId, ScanType scanType, bool shouldGenerateReport)
	{
		ScanId = scanId;
		ScanType = scanType;
		ShouldGenerateReport = shouldGenerateReport;
	}

	public string ScanId { get; }
	public ScanType ScanType { get; }
	public bool ShouldGenerateReport { get; }
	public bool ScanStatisticsReceived { get; set; }
	public bool WorkflowRemediationsReceived { get; set; }
}
