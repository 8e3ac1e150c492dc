/*
 * Picks which scheduled-scan database query ScanScheduler sends.
 */
namespace jalridex.mdcs.job.dispatcher;

public enum GetScanQueryToCall
{
    /// <summary>
    /// Sent with a filter naming one schedule id.
    /// </summary>
    GetById,
    GetByEventFilter,
}
