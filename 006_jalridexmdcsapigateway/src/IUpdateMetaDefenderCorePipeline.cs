/*
 * Defines a pipeline that handles an UpdateMetaDefenderCoreCommandRequest and returns its
 * response, with cancellation defaulting to none.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IUpdateMetaDefenderCorePipeline
    {
        Task<UpdateMetaDefenderCoreCommandResponse> Handle(UpdateMetaDefenderCoreCommandRequest request, CancellationToken cancellationToken = default);
    }
}
