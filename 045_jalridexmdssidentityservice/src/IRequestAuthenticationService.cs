using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Service responsible for processing authentication requests received via the event bus.
/// </summary>
internal interface IRequestAuthenticationService
{
    /// <summary>
    /// Called when the host application has started.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token for graceful shutdown.</param>
    Task OnStarted(CancellationToken cancellationToken = default);
}
