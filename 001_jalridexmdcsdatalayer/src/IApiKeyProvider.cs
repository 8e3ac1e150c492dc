/*
 * Declares storage operations for API keys: lookup by id, by the key's value or by owning user,
 * plus add, update and delete. Single-key writes report success as a bool, while removing all keys
 * of a user returns a DbDeleteResult.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer
{
    public interface IApiKeyProvider
    {
        Task<ApiKey> GetById(string id, CancellationToken cancellationToken = default);
        Task<ApiKey> GetByValue(string value, CancellationToken cancellationToken = default);
        Task<IEnumerable<ApiKey>> GetByUserId(string userId, CancellationToken cancellationToken = default);
        Task<bool> Add(ApiKey apiKey, CancellationToken cancellationToken = default);
        Task<bool> Update(ApiKey apiKey, CancellationToken cancellationToken = default);
        Task<bool> DeleteById(string id, CancellationToken cancellationToken = default);
        Task<DbDeleteResult> DeleteByUserId(string userId, CancellationToken cancellationToken = default);
    }
}
