/*
 * Logs MetaDefender Core add, update and delete. Add and update share
 * AddOrUpdateMetaDefenderCoreCommandResponse, so one response type carries either outcome; delete
 * takes its own response type.
 */
using System.Threading.Tasks;
using System.Threading;

namespace jalridex.mdcs.api.gateway
{
    public interface IMetaDefenderCoreAuditor
    {
        Task LogAddMetaDefenderCore(AddOrUpdateMetaDefenderCoreCommandResponse addOrUpdateMetaDefenderCore, CancellationToken cancellationToken = default);
        Task LogUpdateMetaDefenderCore(AddOrUpdateMetaDefenderCoreCommandResponse addOrUpdateMetaDefenderCore, CancellationToken cancellationToken = default);
        Task LogDeleteMetaDefenderCore(DeleteMetaDefenderCoreCommandResponse deleteMetaDefenderCore, CancellationToken cancellationToken = default);
    }
}
