namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Marker over IJob for database partitioning; declares no members of its own.
/// </summary>
internal interface IDatabasePartitioningJob : IJob;
