namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Marker for the finished Rtp discovery detection job; nothing beyond IJob.
/// </summary>
internal interface IDetectFinishedRtpDiscoveryJob : IJob;
