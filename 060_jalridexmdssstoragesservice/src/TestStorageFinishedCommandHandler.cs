/*
 * Records the outcome of a storage test. Handle turns the reported status into an update
 * definition, writes it to the storage record, then drops that storage's cache entry so later
 * reads fetch the new status. It returns Success whenever both awaited calls complete without
 * throwing.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using NewStorage = jalridex.mdss.core.infrastructure.NewStorage;

namespace jalridex.mdss.storages.service;

internal sealed class TestStorageFinishedCommandHandler
    : IRequestHandler<TestStorageFinishedCommandRequest, TestStorageFinishedCommandResponse>
{
    private readonly IStorageRepository _storageRepository;
    private readonly ICachedProvider<NewStorage> _storageCachedProvider;

    public TestStorageFinishedCommandHandler(
        IStorageRepository storageRepository,
        ICachedProvider<NewStorage> storageCachedProvider
    )
    {
        _storageRepository = storageRepository;
        _storageCachedProvider = storageCachedProvider;
    }

    public async Task<TestStorageFinishedCommandResponse> Handle(
        TestStorageFinishedCommandRequest request,
        CancellationToken cancellationToken
    )
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The status type is cast between the two enums by underlying value.
        var updateDefinition = StorageUpdateDefinitions.UpdateStatus(
            new NewStorageStatus()
            {
                Message = request.StorageStatus.Message,
                StatusType = (StorageStatusType)request.StorageStatus.StatusType,
            }
        );

        await _storageRepository.Update(
            storageId: request.StorageId,
            updateDefinition: updateDefinition,
            cancellationToken: cancellationToken
        );

        // Invalidation follows the update; if done earlier, a read in between could cache the old
        // status again.
        await _storageCachedProvider.InvalidateEntry(request.StorageId, cancellationToken);

        return new TestStorageFinishedCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
        };
    }
}
