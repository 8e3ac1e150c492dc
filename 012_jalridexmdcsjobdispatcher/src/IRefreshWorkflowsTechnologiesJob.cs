namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Marker for refreshing workflow technologies; IJob with no additions.
/// </summary>
internal interface IRefreshWorkflowsTechnologiesJob : IJob;
