using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.license.client;

/// <summary>Provides the tenant id to use for license client calls.</summary>
public interface ILicenseTenantIdProvider
{
    /// <summary>Gets the system tenant id, or null if not set.</summary>
    Task<string> GetTenantIdForLicensingAsync(CancellationToken cancellationToken = default);
}
