namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Marker for the finished-scans detection job; adds nothing to IJob.
/// </summary>
internal interface IDetectFinishedScansJob : IJob;
