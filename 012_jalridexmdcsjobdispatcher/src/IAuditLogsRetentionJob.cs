namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Marker for the audit logs retention job; adds nothing to IJob.
/// </summary>
internal interface IAuditLogsRetentionJob : IJob;
