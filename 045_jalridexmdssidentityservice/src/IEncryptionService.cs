/*
 * Exposes one startup hook that takes an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.identity.service;

public interface IEncryptionService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
