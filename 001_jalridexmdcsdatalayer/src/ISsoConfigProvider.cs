/*
 * Declares reading the first stored SSO configuration and inserting or replacing it.
 */
using jalridex.mdcs.models;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.data.layer
{
    public interface ISsoConfigProvider
    {
        Task<SsoConfig> GetFirst(CancellationToken cancellationToken = default);

        Task<bool> Upsert(SsoConfig ssoConfig, CancellationToken cancellationToken = default);
    }
}
