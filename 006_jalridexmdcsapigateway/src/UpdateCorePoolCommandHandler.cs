/*
 * Renames a core pool by first refusing any name already taken, then writing a pool built from the
 * request's Id and Name. An updated event is published once the provider accepts the write. The
 * checks run in that order, and each failure returns early with its own result code and
 * localization strings.
 */
using MediatR;

using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal class UpdateCorePoolCommandHandler: IRequestHandler<UpdateCorePoolCommandRequest, UpdateCorePoolCommandResponse>
{
    private readonly ICorePoolProvider _corePoolProvider;
    private readonly ICorePoolEventPublisher _corePoolEventPublisher;
    private readonly ICorePoolNameChecker _corePoolNameChecker;

    public UpdateCorePoolCommandHandler(ICorePoolProvider corePoolProvider, ICorePoolEventPublisher corePoolEventPublisher, ICorePoolNameChecker corePoolNameChecker)
    {
        _corePoolProvider = corePoolProvider ?? throw new ArgumentNullException(nameof(corePoolProvider));
        _corePoolEventPublisher = corePoolEventPublisher ?? throw new ArgumentNullException(nameof(corePoolEventPublisher));
        _corePoolNameChecker = corePoolNameChecker ?? throw new ArgumentNullException(nameof(corePoolNameChecker));
    }

    public async Task<UpdateCorePoolCommandResponse> Handle(UpdateCorePoolCommandRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var doesExistCorePoolWithSameName = await _corePoolNameChecker.DoesCorePoolWithSameNameExist(request.Name, cancellationToken).ConfigureAwait(false);
        // A taken name returns a pool holding only the requested name, and Update is not called.
        if (doesExistCorePoolWithSameName)
        {
            return new UpdateCorePoolCommandResponse
            {
                Result = UpdateCorePoolCommandResponse.ResultType.FailedToUpdateCorePoolNameAlreadyExists,
                ResponseKey = UiLocalizationKey.CorePool.FailedToUpdateCorePoolNameAlreadyExists,
                ResponseMessage = UiLocalizationMessage.CorePool.FailedToUpdateCorePoolNameAlreadyExists,
                CorePool = new CorePool
                {
                    Name = request.Name,
                },
            };
        }
        
        // Only Id and Name are set, so the object sent to Update carries no other fields from the
        // stored pool.
        var updatedCorePool = new CorePool
        {
            Id = request.Id,
            Name = request.Name,
        };
        
        // No existence lookup comes first. An unknown Id shows up only as a false result from
        // Update, which returns FailedToUpdateCorePool.
        var updateCorePoolResult = await _corePoolProvider.Update(updatedCorePool, cancellationToken).ConfigureAwait(false);
        if (!updateCorePoolResult)
        {
            return new UpdateCorePoolCommandResponse
            {
                Result = UpdateCorePoolCommandResponse.ResultType.FailedToUpdateCorePool,
                ResponseKey = UiLocalizationKey.CorePool.FailedToUpdateCorePool,
                ResponseMessage = UiLocalizationMessage.CorePool.FailedToUpdateCorePool,
                CorePool = updatedCorePool,
            };
        }
        
        // Publishing follows a write the provider accepted, so subscribers hear only of changes
        // that were stored.
        await _corePoolEventPublisher.PublishCorePoolUpdatedEvent(updatedCorePool.Id, cancellationToken).ConfigureAwait(false);

        // Success leaves ResponseKey and ResponseMessage unset.
        return new UpdateCorePoolCommandResponse
        {
            Result = UpdateCorePoolCommandResponse.ResultType.Success,
            CorePool = updatedCorePool,
        };
    }
}
