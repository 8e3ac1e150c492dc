using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Service for pre-warming Dynamic OIDC schemes on startup.
/// </summary>
internal interface IDynamicOidcPreWarmService
{
    /// <summary>
    /// Executes pre-warming of Dynamic OIDC schemes on startup.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task OnStarted(CancellationToken cancellationToken = default);
}
