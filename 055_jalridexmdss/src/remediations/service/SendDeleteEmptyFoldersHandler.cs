using System;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Handler for the folders deletion request.
/// </summary>
internal sealed class SendDeleteEmptyFoldersHandler(
    ICacheServiceFactory cacheServiceFactory,
    IEventBusService eventBusService,
    IProcessLogService processLogService,
    IReadCachedProvider<AccountDto> accountDtoCachedProvider,
    IEventBusTenantProvider eventBusTenantProvider)
    : IRequestHandler<SendDeleteEmptyFoldersRequest, SendDeleteEmptyFoldersResponse>
{
    private readonly ICacheListService _cacheListService = cacheServiceFactory.CreateListService();
    private readonly ICacheHashService _cacheHashService = cacheServiceFactory.CreateHashService();
    private readonly IReadCachedProvider<AccountDto> _accountDtoCachedProvider = accountDtoCachedProvider;
    private readonly IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider;
    private const int ObjectsPerIteration = 100;

    /// <inheritdoc sdoc="true"/>
    public async Task<SendDeleteEmptyFoldersResponse> Handle(SendDeleteEmptyFoldersRequest deleteEmptyFoldersRequest, CancellationToken cancellationToken)
    {
        // The folders recorded for a scan are read from a sorted set keyed by the scan ID.
        var setId = $"EmptyFolders-Scan-{deleteEmptyFoldersRequest.Scan.Id}";

        var account = await _accountDtoCachedProvider.GetById(deleteEmptyFoldersRequest.Storage.AccountId, cancellationToken);
        // A missing account returns Failed before anything is read or deleted, so the set stays
        // intact.
        if (account is null)
        {
            Serilog.Log.Error($"Failed to delete empty folders. Account with ID {deleteEmptyFoldersRequest.Storage.AccountId} not found.", deleteEmptyFoldersRequest.Storage.AccountId);
            return new SendDeleteEmptyFoldersResponse { Result = HandlerResponse.ResultType.Failed };
        }

        // Folder paths are fetched in pages of ObjectsPerIteration (100), so each event carries at
        // most 100 paths. The pages are read by rank, so all are read before deleted folders leave
        // the set and shift the ranks.
        var folderPathBatches = await _cacheListService.GetPaginatedSortedSet(setId, ObjectsPerIteration, cancellationToken);

        foreach (var folderBatch in await folderPathBatches.ToListAsync(cancellationToken))
        {
            var folderBatchList = folderBatch.ToList();

            // Empty pages publish no event.
            if (folderBatchList.Count == 0)
            {
                continue;
            }

            // One delete event is sent per page, and its response is awaited to learn which
            // folders were actually deleted.
            var response = await eventBusService.PublishDeleteFoldersSpecificEvent(new DeleteFoldersSpecificEvent()
            {
                StorageMetadata = JsonSerializer.Serialize(deleteEmptyFoldersRequest.Storage),
                AccountMetadata = JsonSerializer.Serialize(account),
                FolderPaths = folderBatchList,
                StorageProtocolType = EnumParser.Convert<ProtocolType, StorageProtocolType>(deleteEmptyFoldersRequest.Storage.StorageType.ProtocolType),
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken);

            // A worker that refuses (or never answers) is reported as it replied; the set stays.
            if (response.Result != RpcResponse.ResultType.Success)
            {
                return new SendDeleteEmptyFoldersResponse { Result = (HandlerResponse.ResultType)response.Result };
            }

            // Only folders confirmed as deleted leave the set. Folders that failed stay listed
            // under this scan's key.
            foreach (var folder in response.SuccessfullyDeletedFolders)
            {
                await _cacheListService.RemoveSortedSetElement(setId, folder, cancellationToken);
            }

            // Process-log entries are written only for pages that deleted at least one folder.
            if (response.SuccessfullyDeletedFolders.Any())
            {
                await processLogService.LogDeletedEmptyFolders(deleteEmptyFoldersRequest.Storage, deleteEmptyFoldersRequest.Scan, response.SuccessfullyDeletedFolders, cancellationToken);
            }
        }

        // This also runs when every page was empty or none were returned.
        if (deleteEmptyFoldersRequest.ShouldDeleteEntries)
        {
            await _cacheHashService.RemoveCacheItem(setId, cancellationToken);
        }

        // Success is returned when every worker reply succeeded, even if some folders were not
        // deleted. Those folders remain in the set.
        return new SendDeleteEmptyFoldersResponse { Result = HandlerResponse.ResultType.Success };
    }
}
