namespace jalridex.mdss.database.common;

/// <summary>
/// The retention configuration; when several rows exist the one with the highest Id is current.
/// </summary>
public interface IRetentionConfigRepository
{
    Task<RetentionConfig?> GetFirst(CancellationToken cancellationToken = default);
    Task<bool> Update(RetentionConfig updatedRetentionConfig, CancellationToken cancellationToken = default);
    Task<bool> Add(RetentionConfig retentionConfig, CancellationToken cancellationToken = default);
}
