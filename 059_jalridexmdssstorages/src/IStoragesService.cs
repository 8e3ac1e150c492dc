/*
 * A single cancellable async start hook for a storages service.
 */
namespace jalridex.mdss.storages;

public interface IStoragesService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
