/*
 * A single cancellable async start hook for a groups service.
 */
namespace jalridex.mdss.storages;

public interface IGroupsService
{
    Task OnStarted(CancellationToken cancellationToken = default);
}
