/*
 * Which statistics an event concerns: scan statistics (0) or workflow remediations (1).
 */
namespace jalridex.mdcs.job.dispatcher;

public enum StatisticsEventType
{
    ScanStatistics,
    WorkflowRemediations
}
