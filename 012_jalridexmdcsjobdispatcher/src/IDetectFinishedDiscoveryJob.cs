namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Marker for the finished-discovery detection job; IJob with nothing added.
/// </summary>
internal interface IDetectFinishedDiscoveryJob : IJob;
