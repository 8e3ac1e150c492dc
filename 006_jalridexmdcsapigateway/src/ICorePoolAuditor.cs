/*
 * Logs core pool add, update and delete operations. Each takes the typed response of its own
 * command, so a log entry follows a completed command, and each accepts an optional cancellation
 * token.
 */
using System.Threading.Tasks;
using System.Threading;

namespace jalridex.mdcs.api.gateway
{
    public interface ICorePoolAuditor
    {
        Task LogAddCorePool(AddCorePoolCommandResponse addCorePoolCommandResponse, CancellationToken cancellationToken = default);
        Task LogUpdateCorePool(UpdateCorePoolCommandResponse updateCorePoolCommandResponse, CancellationToken cancellationToken = default);
        Task LogDeleteCorePool(DeleteCorePoolCommandResponse deleteCorePoolCommandResponse, CancellationToken cancellationToken = default);
    }
}
