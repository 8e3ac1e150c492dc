/*
 * Reads the first stored retention configuration and saves changes through an upsert, which
 * creates one if none exists.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer
{
    public interface IRetentionProvider
    {
        Task<RetentionConfig> GetFirst(CancellationToken cancellationToken = default);
        Task<bool> Upsert(RetentionConfig updatedRetentionConfig, CancellationToken cancellationToken = default);
    }
}
