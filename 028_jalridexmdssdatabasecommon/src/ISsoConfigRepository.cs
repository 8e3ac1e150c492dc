/*
 * Contract for SsoConfig rows: the first row, all rows, a lookup by provider and type (both
 * nullable), and whole-object insert or update.
 */
namespace jalridex.mdss.database.common;

public interface ISsoConfigRepository
{
    Task<SsoConfig?> GetFirst(CancellationToken cancellationToken = default);
    Task<IEnumerable<SsoConfig>> GetAll(CancellationToken cancellationToken = default);
    Task<SsoConfig?> GetByFilter(SingleSignOnProvider? provider, SingleSignOnType? type, CancellationToken cancellationToken = default);
    Task<bool> Update(SsoConfig updatedSsoConfig, CancellationToken cancellationToken = default);
    Task<bool> Add(SsoConfig ssoConfig, CancellationToken cancellationToken = default);
}
