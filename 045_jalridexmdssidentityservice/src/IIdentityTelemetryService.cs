/*
 * Exposes one startup hook that takes an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.identity.service;

internal interface IIdentityTelemetryService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
