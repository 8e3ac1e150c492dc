/*
 * A single cancellable async start hook for an accounts service.
 */
namespace jalridex.mdss.storages;

public interface IAccountsService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
