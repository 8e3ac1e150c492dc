/*
 * Creates a core pool once it has confirmed that no existing pool already uses the requested name.
 * It then persists the pool and announces the addition. The name check runs first, so a duplicate
 * never reaches the provider, and the pool's identifier is generated here rather than by storage.
 * The added event is published only after the provider reports success. Each failure returns early
 * with a result code plus a localization key and message.
 */
using MediatR;

using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

using MongoDB.Bson;

namespace jalridex.mdcs.api.gateway;

internal class AddCorePoolCommandHandler: IRequestHandler<AddCorePoolCommandRequest, AddCorePoolCommandResponse>
{
    private readonly ICorePoolProvider _corePoolProvider;
    private readonly ICorePoolEventPublisher _corePoolEventPublisher;
    private readonly ICorePoolNameChecker _corePoolNameChecker;

    public AddCorePoolCommandHandler(ICorePoolProvider corePoolProvider, ICorePoolEventPublisher corePoolEventPublisher, ICorePoolNameChecker corePoolNameChecker)
    {
        _corePoolProvider = corePoolProvider ?? throw new ArgumentNullException(nameof(corePoolProvider));
        _corePoolEventPublisher = corePoolEventPublisher ?? throw new ArgumentNullException(nameof(corePoolEventPublisher));
        _corePoolNameChecker = corePoolNameChecker ?? throw new ArgumentNullException(nameof(corePoolNameChecker));
    }

    public async Task<AddCorePoolCommandResponse> Handle(AddCorePoolCommandRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var doesExistCorePoolWithSameName = await _corePoolNameChecker.DoesCorePoolWithSameNameExist(request.Name, cancellationToken).ConfigureAwait(false);
        if (doesExistCorePoolWithSameName)
        {
            // A duplicate name returns a pool that holds only the requested name and no Id,
            // because nothing was created.
            return new AddCorePoolCommandResponse
            {
                Result = AddCorePoolCommandResponse.ResultType.FailedToAddCorePoolNameAlreadyExists,
                ResponseKey = UiLocalizationKey.CorePool.FailedToAddCorePoolNameAlreadyExists,
                ResponseMessage = UiLocalizationMessage.CorePool.FailedToAddCorePoolNameAlreadyExists,
                CorePool = new CorePool
                {
                    Name = request.Name,
                },
            };
        }
        
        // The Id is a freshly generated MongoDB ObjectId in string form, so the same value is
        // saved and later sent in the event.
        var corePool = new CorePool
        {
            Id = ObjectId.GenerateNewId().ToString(),
            Name = request.Name,
        };
        
        var addCorePoolResult = await _corePoolProvider.Add(corePool, cancellationToken).ConfigureAwait(false);
        if (!addCorePoolResult)
        {
            // A false return from Add leaves the event unpublished, and the response still echoes
            // the pool with its generated Id.
            return new AddCorePoolCommandResponse
            {
                Result = AddCorePoolCommandResponse.ResultType.FailedToAddCorePool,
                ResponseKey = UiLocalizationKey.CorePool.FailedToAddCorePool,
                ResponseMessage = UiLocalizationMessage.CorePool.FailedToAddCorePool,
                CorePool = corePool,
            };
        }
        
        await _corePoolEventPublisher.PublishCorePoolAddedEvent(corePool.Id, cancellationToken).ConfigureAwait(false);

        // Success sets no ResponseKey or ResponseMessage, unlike the failure paths.
        return new AddCorePoolCommandResponse
        {
            Result = AddCorePoolCommandResponse.ResultType.Success,
            CorePool = corePool,
        };
    }
}
