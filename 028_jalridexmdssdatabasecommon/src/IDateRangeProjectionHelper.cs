namespace jalridex.mdss.database.common;

/// <summary>
/// A projection limited to a date window, or to the files of a scan workflow snapshot.
/// </summary>
public interface IDateRangeProjectionHelper<T> : IProjectionHelper<T>
{
    Task<T> BuildProjection(string scanId, DateTime minDate, DateTime maxDate, string? snapshotId, CancellationToken cancellationToken = default);
}
