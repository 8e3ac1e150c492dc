namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Marker for the re-encryption saga cleanup job; no members beyond IJob.
/// </summary>
internal interface IReEncryptionSagaCleanupJob : IJob;
