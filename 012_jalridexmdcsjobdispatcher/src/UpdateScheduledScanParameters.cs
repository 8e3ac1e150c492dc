/*
 * Serializable pair of optional scan times, settable only at initialization.
 */
namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public class UpdateScheduledScanParameters
{
    public DateTime? NextScanTime { get; init; }

    public DateTime? LastScanTime { get; init; }
}
