/*
 * Defines a pipeline that handles a DeleteMetaDefenderCoreCommandRequest and returns its response,
 * with cancellation defaulting to none.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    public interface IDeleteMetaDefenderCorePipeline
    {
        Task<DeleteMetaDefenderCoreCommandResponse> Handle( DeleteMetaDefenderCoreCommandRequest request, CancellationToken cancellationToken = default);
    }
}
