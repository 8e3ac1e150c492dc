/*
 * Same single cancellable start-hook shape, here for autodiscovery.
 */
namespace jalridex.mdss.storages;

public interface IAutodiscoveryService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
