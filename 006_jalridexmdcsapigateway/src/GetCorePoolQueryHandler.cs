/*
 * MediatR handler that looks up a core pool by the request's id. When the pool is missing, it
 * returns a NotFound response with a fixed message key and text instead of throwing. Otherwise it
 * gathers the storage units linked to the pool and the pool's cores, and converts all three into
 * the DTO carried by a success response.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using MediatR;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Handles <see cref="GetCorePoolQueryRequest"/> with <see cref="GetCorePoolQueryResponse"/>
/// </summary>
public class GetCorePoolQueryHandler : IRequestHandler<GetCorePoolQueryRequest, GetCorePoolQueryResponse>
{
    private readonly ICorePoolProvider _corePoolProvider;
    private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;
    private readonly ICorePoolStorageUsageRetriever _corePoolStorageUsageRetriever;

    public GetCorePoolQueryHandler(ICorePoolProvider corePoolProvider, IMetaDefenderCoreProvider metaDefenderCoreProvider,
        ICorePoolStorageUsageRetriever corePoolStorageUsageRetriever)
    {
        _corePoolProvider = corePoolProvider ?? throw new ArgumentNullException(nameof(corePoolProvider));
        _metaDefenderCoreProvider = metaDefenderCoreProvider ?? throw new ArgumentNullException(nameof(metaDefenderCoreProvider));
        _corePoolStorageUsageRetriever = corePoolStorageUsageRetriever ?? throw new ArgumentNullException(nameof(corePoolStorageUsageRetriever));
    }

    /// <inheritdoc />
    public async Task<GetCorePoolQueryResponse> Handle(GetCorePoolQueryRequest request, CancellationToken cancellationToken = default)
    {
        // Cancellation is checked before any provider call, so a cancelled request does no data
        // access.
        cancellationToken.ThrowIfCancellationRequested();

        var corePool = await _corePoolProvider.GetById(request.CorePoolId, cancellationToken).ConfigureAwait(false);
        if (corePool == null)
        {
            return new GetCorePoolQueryResponse
            {
                Result = GetCorePoolQueryResponse.ResultType.NotFound,
                ResponseKey = "REST_API_MSG_UNABLE_TO_GET_CORE_POOL_NOT_FOUND",
                ResponseMessage = "We were unable to retrieve the core pool. It could not be found."
            };
        }

        // Both follow-up lookups use the id of the loaded pool rather than the raw request value.
        // They only run after the NotFound check.
        var usedBy = await _corePoolStorageUsageRetriever.GetStorageUnitsLinkedByCorePool(corePool.Id, cancellationToken).ConfigureAwait(false);
        var cores = await _metaDefenderCoreProvider.GetAllByCorePoolId(corePool.Id, cancellationToken).ConfigureAwait(false);

        return new GetCorePoolQueryResponse
        {
            Result = GetCorePoolQueryResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            CorePool = CorePoolToCorePoolDtoConverter.Convert(corePool, usedBy, cores)
        };
    }
}
