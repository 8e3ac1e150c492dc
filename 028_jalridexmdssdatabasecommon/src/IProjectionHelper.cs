namespace jalridex.mdss.database.common;

/// <summary>
/// Builds a statistics projection of one scan from minDate on.
/// </summary>
public interface IProjectionHelper<T>
{
    Task<T> BuildProjection(string scanId, DateTime minDate, CancellationToken cancellationToken = default);
}
