namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Marker for the reports retention job; adds no members to IJob.
/// </summary>
internal interface IReportsRetentionJob : IJob;
