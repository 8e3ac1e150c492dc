namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Marker for reprocessing failed objects; declares nothing beyond IJob.
/// </summary>
internal interface IReprocessFailedObjectsJob : IJob;
