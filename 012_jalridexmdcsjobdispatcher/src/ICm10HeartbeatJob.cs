namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Gives ICm10HeartbeatJob its own type; it adds no members to IJob.
/// </summary>
internal interface ICm10HeartbeatJob : IJob;
