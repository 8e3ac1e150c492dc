/*
 * Declares a single awaitable startup callback that accepts an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.license.service;

public interface IEncryptionService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
