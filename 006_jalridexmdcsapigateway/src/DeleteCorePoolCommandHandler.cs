/*
 * Deletes a core pool through a fixed order of checks. The pool must exist, and no storage may
 * still refer to it. Its associated MetaDefender Core servers are then removed, and only after
 * that is the pool itself removed and a deleted event published. Each step returns early with its
 * own result code and localization strings, so a failure at any step stops the later ones. Because
 * storage usage is checked before any removal, a pool still in use loses neither its servers nor
 * its record.
 */
using MediatR;

using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal class DeleteCorePoolCommandHandler: IRequestHandler<DeleteCorePoolCommandRequest, DeleteCorePoolCommandResponse>
{
    private readonly ICorePoolProvider _corePoolProvider;
    private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;
    private readonly IStorageProvider _storageProvider;
    private readonly ICorePoolEventPublisher _corePoolEventPublisher;

    public DeleteCorePoolCommandHandler(ICorePoolProvider corePoolProvider, IMetaDefenderCoreProvider metaDefenderCoreProvider, IStorageProvider storageProvider, ICorePoolEventPublisher corePoolEventPublisher)
    {
        _corePoolProvider = corePoolProvider ?? throw new ArgumentNullException(nameof(corePoolProvider));
        _metaDefenderCoreProvider = metaDefenderCoreProvider ?? throw new ArgumentNullException(nameof(metaDefenderCoreProvider));
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _corePoolEventPublisher = corePoolEventPublisher ?? throw new ArgumentNullException(nameof(corePoolEventPublisher));
    }

    public async Task<DeleteCorePoolCommandResponse> Handle(DeleteCorePoolCommandRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        // The pool is loaded up front so every later response can echo it; a null here means the
        // Id is unknown.
        var corePool = await _corePoolProvider.GetById(request.Id, cancellationToken).ConfigureAwait(false);
        if (corePool == null)
        {
            // No CorePool is set because none was found.
            return new DeleteCorePoolCommandResponse
            {
                Result = DeleteCorePoolCommandResponse.ResultType.FailedCorePoolNotFound,
                ResponseKey = UiLocalizationKey.CorePool.FailedToDeleteCorePoolNotFound,
                ResponseMessage = UiLocalizationMessage.CorePool.FailedToDeleteCorePoolNotFound,
            };
        }
        
        // Usage is judged by storage records that carry this pool Id, through the private helper
        // below.
        var isCorePoolUsedByAnyStorage = await IsCorePoolUsedByAnyStorage(request.Id, cancellationToken).ConfigureAwait(false);
        if (isCorePoolUsedByAnyStorage)
        {
            return new DeleteCorePoolCommandResponse
            {
                Result = DeleteCorePoolCommandResponse.ResultType.FailedCorePoolIsInUse,
                ResponseKey = UiLocalizationKey.CorePool.FailedToDeleteCorePoolIsInUse,
                ResponseMessage = UiLocalizationMessage.CorePool.FailedToDeleteCorePoolIsInUse,
                CorePool = corePool,
            };
        }
        
        // Servers are removed by pool Id before the pool itself. If that deletion is not
        // acknowledged, the pool record is kept and this failure is returned.
        var deleteAllServersFromCorePoolResult = await _metaDefenderCoreProvider.DeleteAllByCorePoolId(request.Id, cancellationToken).ConfigureAwait(false);
        if (!deleteAllServersFromCorePoolResult.IsAcknowledged)
        {
            return new DeleteCorePoolCommandResponse
            {
                Result = DeleteCorePoolCommandResponse.ResultType.FailedToDeleteCorePoolCouldNotRemoveAssociatedServers,
                ResponseKey = UiLocalizationKey.CorePool.FailedToDeleteCorePoolCouldNotRemoveAssociatedServers,
                ResponseMessage = UiLocalizationMessage.CorePool.FailedToDeleteCorePoolCouldNotRemoveAssociatedServers,
                CorePool = corePool,
            };
        }
        
        // This runs only after the servers were removed; a false result returns
        // FailedToDeleteCorePool.
        var deleteResult = await _corePoolProvider.Delete(request.Id, cancellationToken).ConfigureAwait(false);
        if (!deleteResult)
        {
            return new DeleteCorePoolCommandResponse
            {
                Result = DeleteCorePoolCommandResponse.ResultType.FailedToDeleteCorePool,
                ResponseKey = UiLocalizationKey.CorePool.FailedToDeleteCorePool,
                ResponseMessage = UiLocalizationMessage.CorePool.FailedToDeleteCorePool,
                CorePool = corePool,
            };
        }
        
        // The event carries the request Id and is published only after the provider has confirmed
        // the delete.
        await _corePoolEventPublisher.PublishCorePoolDeletedEvent(request.Id, cancellationToken).ConfigureAwait(false);

        return new DeleteCorePoolCommandResponse
        {
            Result = DeleteCorePoolCommandResponse.ResultType.Success,
            CorePool = corePool,
        };
    }
    
    /// <summary>
    /// Returns true when at least one storage references the pool. An empty result yields false,
    /// which lets the delete proceed.
    /// </summary>
    private async Task<bool> IsCorePoolUsedByAnyStorage(string corePoolId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var storages = await _storageProvider.GetAllByCorePoolId(corePoolId, cancellationToken).ConfigureAwait(false);
        return storages.Any();
    }
}
