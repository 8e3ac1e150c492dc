namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Marker over IJob for deleting empty folders; adds no members.
/// </summary>
internal interface IDeleteEmptyFoldersJob : IJob;
