/*
 * Keeps Microsoft Graph change-notification subscriptions and list delta links alive for
 * real-time, event-based scans, and creates or removes them on request. The scheduled path runs
 * DoJob, then Execute: GetGraphEventBasedScans collects scans whose storage is a Microsoft Graph
 * vendor, and each stored GraphSubscriptionCacheItem whose subscription or delta link is close to
 * expiry is renewed. The request path is HandleGraphSubscription, which dispatches Create to
 * HandleCreateSubscription (resolve site and document libraries, then one delta link and one
 * subscription per library) and Delete to HandleDeleteSubscription. Every path stores its state as
 * a JSON list of GraphSubscriptionCacheItem in the scan's AdditionalProperties, written through
 * SetGraphSubscriptionCacheItem or cleared directly.
 */
using System.Text.Json;
using MediatR;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph.Sites.Item.Lists.Item.Items.Delta;
using Microsoft.Kiota.Abstractions;
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Serves both as a scheduled multi-tenant job and as the handler for subscription RPC events, so
/// the same cached providers and Graph client factory are shared by both paths.
/// </summary>
internal sealed class GraphSubscriptionJob(
    IGraphServiceClientFactory graphServiceClientFactory,
    IReadCachedProvider<AccountDto> accountDtoCachedProvider,
    IEventBusService eventBusService,
    IWriteThroughCachedProvider<ScanDto> scanCachedProvider,
    IMediator mediator,
    ITenantProvider tenantProvider,
    IEventBusTenantProvider eventBusTenantProvider)
    : MultiTenantJob(mediator, tenantProvider), IGraphSubscriptionJob
{
    private IEventBusService EventBusService = eventBusService;
    private IEventBusTenantProvider eventBusTenantProvider = eventBusTenantProvider;
    /// <summary>
    /// Shared log template for every path that fails to load the AccountDto referenced by a
    /// subscription entry or message.
    /// </summary>
    private const string FailedToGetAccountForScanIdLogMessage = "Failed to get account for ScanId: {ScanId}";
    /// <summary>
    /// Execute compares expiries in days against the thresholds below, so a run that happens once a
    /// day catches an item before it reaches its stored expiry.
    /// </summary>
    protected override TimeSpan RunInterval => TimeSpan.FromDays(1);
    protected override string JobName => "GraphSubscriptionJob";
    protected override bool UseSemaphore => true;
    private const string DocumentLibraryTemplate = "documentLibrary";
    /// <summary>
    /// A delta link is renewed once fewer than 2 days remain; with the 7-day expiry set in
    /// GetDeltaLink, that happens about 5 days after it was stored.
    /// </summary>
    private const int DeltaLinkRenewalThreshold = 2;
    /// <summary>
    /// A subscription is renewed once fewer than 3 days remain; with the 30-day expiry set in
    /// CreateGraphSubscription, that happens about 27 days after it was created.
    /// </summary>
    private const int GraphSubscriptionRenewalThreshold = 3;
    /// <summary>
    /// Unlike the event bus fields above, these three dependencies throw ArgumentNullException at
    /// construction when null.
    /// </summary>
    private readonly IGraphServiceClientFactory _graphServiceClientFactory = graphServiceClientFactory ?? throw new ArgumentNullException(nameof(graphServiceClientFactory));

    private readonly IReadCachedProvider<AccountDto> _accountDtoCachedProvider =
        accountDtoCachedProvider ?? throw new ArgumentNullException(nameof(accountDtoCachedProvider));

    private readonly IWriteThroughCachedProvider<ScanDto> _scanCachedProvider =
        scanCachedProvider ?? throw new ArgumentNullException(nameof(scanCachedProvider));

    protected override async Task DoJob(CancellationToken cancellationToken)
    {
        // Checks cancellation before the TimeMeasure scope opens, so a cancelled run is not timed.
        cancellationToken.ThrowIfCancellationRequested();
        using (TimeMeasure.Start(GetJobTemplateLog()))
        {
            await Execute(cancellationToken);
        }
    }

    /// <summary>
    /// Main execution logic for the Graph subscription job
    /// </summary>
    private async Task Execute(CancellationToken cancellationToken)
    {
        // Returns an empty list when the scan RPC fails, so a failed lookup makes the run a no-op
        // instead of throwing.
        var graphScans = await GetGraphEventBasedScans(cancellationToken);
        // Captured once so every expiry in this run is compared against the same instant.
        var now = DateTime.UtcNow;
        foreach (var scan in graphScans)
        {
            // A scan with null, empty or unparseable AdditionalProperties yields no entries and is
            // skipped.
            var subscriptionInfoList = JsonParser<List<GraphSubscriptionCacheItem>>.Deserialize(scan.AdditionalProperties ?? string.Empty);
            if(subscriptionInfoList == null || subscriptionInfoList.Count == 0)
            {
                continue;
            }
            foreach (var subscriptionInfo in subscriptionInfoList)
            {
                // The subscription check and the delta link check are independent, so one entry
                // can get both. Example: with the subscription expiring in 2.5 days and the delta
                // link in 1 day, 2.5 < 3 and 1 < 2, so both renewals run in this order.
                if ((subscriptionInfo.SubscriptionExpiryUtc - now).TotalDays < GraphSubscriptionRenewalThreshold)
                {
                    Serilog.Log.Information("Renewing subscription for ScanId: {ScanId}, SubscriptionId: {SubscriptionId}", subscriptionInfo.ScanId, subscriptionInfo.SubscriptionId);
                    await RenewSubscription(subscriptionInfo, scan, cancellationToken);
                }
                // When RenewSubscription ran first, it has already replaced SubscriptionId and
                // SubscriptionExpiryUtc on this same item instance, and RenewDeltaLink copies
                // those fields into the entry it writes.
                if ((subscriptionInfo.DeltaLinkExpiryUtc - now).TotalDays < DeltaLinkRenewalThreshold)
                {
                    Serilog.Log.Information("Renewing delta link for ScanId: {ScanId}, SubscriptionId: {SubscriptionId}", subscriptionInfo.ScanId, subscriptionInfo.SubscriptionId);
                    await RenewDeltaLink(subscriptionInfo, scan, cancellationToken);
                }
            }
        }
    }

    /// <summary>
    /// Retrieves all the Graph event based scans from the storage
    /// </summary>
    private async Task<List<ScanDto>> GetGraphEventBasedScans(CancellationToken cancellationToken)
    {
        // The RPC filter only narrows the result to RealTime scans; the handling type and the
        // storage vendor are checked locally below.
        var getScanEvent = new GetScanEvent
        {
            Filter = new GetScanEventFilter
            {
                ScanType = [ScanType.RealTime]
            },
            QueryToCall = GetScanQueryToCall.GetByEventFilter,
            TenantId = eventBusTenantProvider.TenantId
        };
        var getAllScansRPCResult = await EventBusService.PublishGetAllPaginatedScansRpcEvent(getScanEvent, cancellationToken);
        // A null Scans list counts as a failure even when the result is Success.
        if (getAllScansRPCResult.Result != RpcResponse.ResultType.Success || getAllScansRPCResult.Scans == null)
        {
            Serilog.Log.Error("Failed to retrieve scans for Graph subscription job");
            return [];
        }

        // The property pattern fails when RealTimeScanConfig is null, so scans without a real-time
        // config are dropped here.
        var realTimeScans = getAllScansRPCResult.Scans.Where(s => s.ScanConfigDto.RealTimeScanConfig is
            { HandlingType: RealTimeHandlingType.EventBased }).ToList();

        //get storages info
        var graphScans = new List<ScanDto>();
        foreach (var scan in realTimeScans)
        {
            // One storage RPC per scan. A scan whose storage lookup fails or returns null is left
            // out rather than ending the whole run.
            var storage = await GetStorageById(scan.StorageId, cancellationToken);
            if (storage is not null && storage.StorageType.VendorType == StorageVendorType.MicrosoftGraph)
            {
                graphScans.Add(scan);
            }
        }

        return graphScans;
    }

    private async Task<NewStorage?> GetStorageById(string storageId, CancellationToken cancellationToken)
    {
        // The request is wrapped as a JSON element in Content, and the reply Content is
        // deserialized back into NewStorage.
        var storageDbQueryGetByIdEvent = new StorageDbQueryEvent
        {
            DbQueryType = StorageDbQueryType.GetById,
            Content = JsonParser<GetStorageByIdRequest>.SerializeToElement(new GetStorageByIdRequest(storageId)),
            TenantId = eventBusTenantProvider.TenantId
        };
        var storageRpcResponse = await EventBusService.PublishRpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(storageDbQueryGetByIdEvent, cancellationToken);
        if (storageRpcResponse.Result != RpcResponse.ResultType.Success)
        {
            Serilog.Log.Warning("Failed to retrieve storage with ID {StorageId}", storageId);
            return null;
        }

        // Can still return null when Content does not deserialize, which the caller treats the
        // same as a failed RPC.
        var storage = JsonParser<NewStorage>.Deserialize(storageRpcResponse.Content);
        return storage;
    }
    
    /// <summary>
    /// Renews the existing Graph subscription
    /// </summary>
    private async Task RenewSubscription(GraphSubscriptionCacheItem item, ScanDto scan, CancellationToken cancellationToken)
    {
        // Get account information
        var account = await _accountDtoCachedProvider.GetById(item.AccountId, cancellationToken);
        // Each failure check in this method only logs and returns, leaving the stored entry and
        // the old subscription as they were, so a later daily run retries while the entry stays
        // under the threshold.
        if (account == null)
        {
            Serilog.Log.Error(FailedToGetAccountForScanIdLogMessage, item.ScanId);
            return;
        }

        // Deserialize storage credentials
        var credentials = JsonParser<GraphStorageCredentialsMessage>.Deserialize(account.Credentials);
        if (credentials == null)
        {
            Serilog.Log.Error("Failed to deserialize storage credentials for ScanId: {ScanId}", item.ScanId);
            return;
        }

        // Create Graph client
        var graphClient = _graphServiceClientFactory.Create(credentials);

        // Create new subscription
        var (subscriptionExpiry, subscriptionId) = await CreateGraphSubscription(graphClient, item.SubscriptionUrl, item.SiteId, item.ListId, cancellationToken);
        // The replacement is created before the old one is deleted, so a failed creation keeps the
        // existing subscription in place.
        if (subscriptionId == null)
        {
            Serilog.Log.Error("subscription renewal: Failed to retrieve Graph subscriptionId");
            return;
        }
        
        // Delete old subscription (it may have expired or been deleted already; the new one is stored all the same)
        try
        {
            // Only ODataError is caught here; any other exception leaves the method before the
            // item fields or the cache are updated.
            await graphClient.Subscriptions[item.SubscriptionId].DeleteAsync(cancellationToken: cancellationToken);
        }
        catch (ODataError odataError)
        {
            Serilog.Log.Warning(odataError, "Failed to delete subscription {SubscriptionId} for ScanId: {ScanId} from Graph API",
                item.SubscriptionId, item.ScanId);
        }
        // The delta link renewal that follows in the same run then keeps the new subscription.
        (item.SubscriptionId, item.SubscriptionExpiryUtc) = (subscriptionId, subscriptionExpiry);

        // Update cache with subscriptionId and other items for later deletion
        await SetGraphSubscriptionCacheItem(new GraphSubscriptionCacheItem
        {
            ScanId = item.ScanId,
            SubscriptionUrl = item.SubscriptionUrl,
            SubscriptionId = subscriptionId,
            AccountId = account.Id,
            SiteId = item.SiteId,
            ListId = item.ListId,
            DeltaLink = item.DeltaLink,
            SubscriptionExpiryUtc = subscriptionExpiry,
            DeltaLinkExpiryUtc = item.DeltaLinkExpiryUtc
        }, scan, cancellationToken);
    }

    /// <summary>
    /// Renews the existing Graph delta link
    /// </summary>
    private async Task RenewDeltaLink(GraphSubscriptionCacheItem item,  ScanDto scan, CancellationToken cancellationToken)
    {
        // Get account information
        var account = await _accountDtoCachedProvider.GetById(item.AccountId, cancellationToken);
        // Reloads the account and rebuilds the Graph client separately from RenewSubscription,
        // because either renewal can run without the other.
        if (account == null)
        {
            Serilog.Log.Error(FailedToGetAccountForScanIdLogMessage, item.ScanId);
            return;
        }

        // Deserialize storage credentials
        var credentials = JsonParser<GraphStorageCredentialsMessage>.Deserialize(account.Credentials);
        if (credentials == null)
        {
            Serilog.Log.Error("Failed to deserialize storage credentials for ScanId: {ScanId}", item.ScanId);
            return;
        }

        // Create Graph client
        var graphClient = _graphServiceClientFactory.Create(credentials);

        // Create new delta link
        var (deltaLinkExpiry, deltaLink) = await GetDeltaLink(graphClient, item.SiteId, item.ListId, item.DeltaLink, cancellationToken);
        // A failed renewal leaves the stored delta link and its expiry untouched, so the next run
        // tries again.
        if (deltaLink == null)
        {
            Serilog.Log.Error("deltaLink renewal: Failed to retrieve Graph deltaLink");
            return;
        }

        // Update cache with deltaLink and other items for later use
        await SetGraphSubscriptionCacheItem(new GraphSubscriptionCacheItem
        {
            ScanId = item.ScanId,
            SubscriptionUrl = item.SubscriptionUrl,
            SubscriptionId = item.SubscriptionId,
            AccountId = account.Id,
            SiteId = item.SiteId,
            ListId = item.ListId,
            DeltaLink = deltaLink,
            SubscriptionExpiryUtc = item.SubscriptionExpiryUtc,
            DeltaLinkExpiryUtc = deltaLinkExpiry
        }, scan, cancellationToken);
    }

    /// <summary>
    /// Handles requests based on actionType.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<GraphSubscriptionRpcResponse> HandleGraphSubscription(GraphSubscriptionEvent message, CancellationToken cancellationToken)
    {
        // Cancellation is checked before dispatch; each handler checks again on entry.
        cancellationToken.ThrowIfCancellationRequested();

        switch (message.ActionType)
        {
            case GraphSubscriptionActionType.Create:
                Serilog.Log.Information("Creating subscription for ScanId: {ScanId}", message.ScanId);
                return await HandleCreateSubscription(message, cancellationToken);
            case GraphSubscriptionActionType.Delete:
                Serilog.Log.Information("Deleting subscription for ScanId: {ScanId}", message.ScanId);
                // Delete reports success whatever HandleDeleteSubscription found, because that
                // method only logs a missing scan, missing entries or failed Graph deletions.
                await HandleDeleteSubscription(message, cancellationToken);
                return new GraphSubscriptionRpcResponse()
                {
                    Result = RpcResponse.ResultType.Success,
                    ResponseKey = "REST_API_MSG_SUCCESS",
                    ResponseMessage = "Successful request"
                };
            // Any ActionType other than Create or Delete gets the generic error response without
            // touching Graph or the cache.
            default:
                Serilog.Log.Error("Unknown action type: {ActionType}", message.ActionType);
                return new GraphSubscriptionRpcResponse()
                {
                    Result = RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage ="An error occured"
                };
        }
    }
    
    /// <summary>
    /// Uses the needed RealTimeScanData from the storageconfig from the message to create a subscription
    /// receive the Volume RealTime system to register the subscription
    /// </summary>
    /// <param name="message"></param>
    /// <returns></returns>
    private async Task<GraphSubscriptionRpcResponse> HandleCreateSubscription(GraphSubscriptionEvent message, CancellationToken cancellationToken)
    {
        // The account is loaded before the message fields are validated, so a missing account is
        // reported even when the message is incomplete.
        cancellationToken.ThrowIfCancellationRequested();
        // Get account information directly from database using cache
        var account = await _accountDtoCachedProvider.GetById(message.AccountId, cancellationToken);
        if (account == null)
        {
            Serilog.Log.Error(FailedToGetAccountForScanIdLogMessage, message.ScanId);
            return new GraphSubscriptionRpcResponse()
            {
                Result = RpcResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occured"
            };
        }

        // The account credentials are validated here with the message fields, because they are the
        // source of the Graph client built below.
        if (string.IsNullOrWhiteSpace(message.ScanId) || 
            string.IsNullOrWhiteSpace(message.StorageSource) || 
            string.IsNullOrWhiteSpace(account.Credentials) || 
            string.IsNullOrWhiteSpace(message.MdssBaseUrl))
        {

            Serilog.Log.Error("Required fields are missing in the message: {Message}", message);
            return new GraphSubscriptionRpcResponse()
            {
                Result = RpcResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occured"
            };
        }
        
        // Deserialize JSON strings to objects
        var storageCredentials = JsonParser<GraphStorageCredentialsMessage>.Deserialize(account.Credentials);
        var storageSource = JsonParser<GraphSource>.Deserialize(message.StorageSource);

        // Both JSON payloads must parse; either one failing returns the generic error before any
        // Graph call is made.
        if (storageCredentials == null || storageSource == null)
        {
           Serilog.Log.Error("Failed to deserialize Graph storage credentials or source.");
           return new GraphSubscriptionRpcResponse()
           {
               Result = RpcResponse.ResultType.Error,
               ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
               ResponseMessage = "An error occured"
           };
        }

        // Create the Graph client using the factory
        var graphClient = _graphServiceClientFactory.Create(storageCredentials);
        // GetSiteAndListIds signals every failure as a null siteId with an empty list, which the
        // condition below catches.
        var (siteId, listIds) = await GetSiteAndListIds(graphClient, storageSource, cancellationToken);
        
        if (siteId == null || listIds == null || listIds.Count == 0)
        {
            Serilog.Log.Error("Failed to retrieve Graph siteId or listIds");
            return new GraphSubscriptionRpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_GRAPH_DOCUMENT_LIBRARIES_ERROR",
                ResponseMessage = "Failed to retrieve all document libraries. Please check your connection, proxy or anything else that can block the communication"
            };
        }

        //in case any of the list ids are null or empty
        var validListIds = listIds.Where(id => !string.IsNullOrWhiteSpace(id)).ToList();

        // Drops blank IDs so no subscription is attempted for a list without an identifier; if
        // nothing remains, the document-library error is returned.
        if (validListIds.Count == 0)
        {
            Serilog.Log.Error("No valid list IDs found after filtering nulls");
            return new GraphSubscriptionRpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_GRAPH_DOCUMENT_LIBRARIES_ERROR",
                ResponseMessage = "Failed to retrieve all document libraries. Please check your connection, proxy or anything else that can block the communication"
            };
        }

        // The response of this method is returned as is, so the first failure for any library
        // becomes the result of the whole request.
        return await SubscribeToDocumentLibraries(
            graphClient,
            siteId,
            validListIds,
            message,
            account,
            cancellationToken);
    }

    /// <summary>
    /// Subscribes to Graph delta events for a list of document libraries in SharePoint.
    /// Creates a webhook subscription for each library to receive notifications when items are created, updated, or deleted.
    /// </summary>
    private async Task<GraphSubscriptionRpcResponse> SubscribeToDocumentLibraries(
        GraphServiceClient graphClient,
        string siteId,
        List<string> listIds, 
        GraphSubscriptionEvent message, 
        AccountDto account, 
        CancellationToken cancellationToken)
    {
        // Libraries are handled one at a time. When one fails, the method returns an error at
        // once, and libraries processed before it keep the entries already written.
        foreach (var listId in listIds)
        {
            // A null existingDeltaLink makes GetDeltaLink start from a fresh delta query instead
            // of continuing from a stored one.
            var (deltaLinkExpiry, deltaLink) = await GetDeltaLink(
                graphClient,
                siteId,
                listId: listId,
                existingDeltaLink: null,
                cancellationToken: cancellationToken);
            // With multi-tenancy enabled the notification URL gets an extra tenant segment: for
            // tenant T, client C and scan S the path ends in graph/T/C/S instead of graph/C/S.
            var subscriptionUrl = EnvironmentVariable.MultiTenantEnabled
                ? $"{message.MdssBaseUrl}/api/webhook/realtime/graph/{eventBusTenantProvider.TenantId}/{message.ClientId}/{message.ScanId}"
                : $"{message.MdssBaseUrl}/api/webhook/realtime/graph/{message.ClientId}/{message.ScanId}";

            // The same URL is later stored in SubscriptionUrl so that RenewSubscription can
            // recreate the subscription with an identical notification target.
            var (subscriptionExpiry, subscriptionId) = await CreateGraphSubscription(
                graphClient,
                subscriptionUrl,
                siteId,
                listId,
                cancellationToken);
            // Both values are checked together after both calls. A null from either one ends the
            // request with the subscription error response.
            if (deltaLink == null || subscriptionId == null)
            {
                Serilog.Log.Error("Failed to retrieve Graph deltaLink or subscriptionId");
                return new GraphSubscriptionRpcResponse()
                {
                    Result = RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_GRAPH_DELTA_SUBSCRIPTION_ERROR",
                    ResponseMessage = "Failed to create or validate the SharePoint subscription. Please ensure the MDSS deployment uses HTTPS with a valid certificate."
                };
            }

            // Get ScanDto for cache item
            var scanDto = await _scanCachedProvider.GetById(message.ScanId, cancellationToken);
            // The scan is looked up on each pass; SetGraphSubscriptionCacheItem reloads it again
            // by Id, so entries written on earlier passes are kept.
            if (scanDto == null)
            {
                Serilog.Log.Error("Failed to retrieve scan for ScanId: {ScanId}", message.ScanId);
                return new GraphSubscriptionRpcResponse()
                {
                    Result = RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occured"
                };
            }

            // Update cache with subscription info for later deletion
            await SetGraphSubscriptionCacheItem(new GraphSubscriptionCacheItem
            {
                ScanId = message.ScanId,
                SubscriptionUrl = subscriptionUrl,
                SubscriptionId = subscriptionId,
                AccountId = account.Id,
                SiteId = siteId,
                ListId = listId,
                DeltaLink = deltaLink,
                SubscriptionExpiryUtc = subscriptionExpiry,
                DeltaLinkExpiryUtc = deltaLinkExpiry
            }, scanDto, cancellationToken);
        }
        // Success is only reached when every library got a delta link, a subscription and a stored
        // entry.
        return new GraphSubscriptionRpcResponse()
        {
            Result = RpcResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request"
        };
    }

    /// <summary>
    /// Deletes the scan's subscriptions from the Graph API and clears them from the scan's AdditionalProperties.
    /// </summary>
    /// <param name="message">The event containing the subscription information to delete</param>
    /// <param name="cancellationToken">Cancellation token to abort the operation if needed</param>
    private async Task HandleDeleteSubscription(GraphSubscriptionEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Get the scan from cache to retrieve subscription info
        var scan = await _scanCachedProvider.GetById(message.ScanId, cancellationToken);
        // Returns quietly when the scan is gone; the caller still reports success.
        if (scan == null)
        {
            Serilog.Log.Warning("Scan not found for ScanId: {ScanId}", message.ScanId);
            return;
        }

        // Deserialize subscription info list from AdditionalProperties
        var subscriptionInfo = JsonParser<List<GraphSubscriptionCacheItem>>.Deserialize(scan.AdditionalProperties ?? string.Empty);
        // With no stored entries there is nothing to delete in Graph, and AdditionalProperties is
        // left as it is.
        if (subscriptionInfo == null || subscriptionInfo.Count == 0)
        {
            Serilog.Log.Warning("Subscription info not found in scan AdditionalProperties for ScanId: {ScanId}", message.ScanId);
            return;
        }

        // Get account information to retrieve credentials
        foreach (var subscription in subscriptionInfo)
        {
            // The account is resolved per entry because each entry carries its own AccountId; an
            // entry whose account or credentials fail is skipped and the rest are still processed.
            var account = await _accountDtoCachedProvider.GetById(subscription.AccountId, cancellationToken);
            if (account == null)
            {
                Serilog.Log.Error(FailedToGetAccountForScanIdLogMessage, message.ScanId);
                continue;
            }

            //try to delete graph subscription
            var credentials = JsonParser<GraphStorageCredentialsMessage>.Deserialize(account.Credentials);
            if (credentials == null)
            {
                Serilog.Log.Error("Failed to deserialize storage credentials for ScanId: {ScanId}", message.ScanId);
                continue;
            }

            // A new Graph client is built for each entry, even when entries share an account.
            var graphClient = _graphServiceClientFactory.Create(credentials);

            // Delete the subscription from Graph API (best-effort, don't block scan deletion)
            try
            {
                Serilog.Log.Information("Deleting subscription {SubscriptionId} for ScanId: {ScanId}",
                    subscription.SubscriptionId, message.ScanId);
                // Every exception is caught here, unlike in RenewSubscription, so one failed
                // deletion never stops the loop or the clearing step below.
                await graphClient.Subscriptions[subscription.SubscriptionId].DeleteAsync(cancellationToken: cancellationToken);
            }
            catch (Exception e)
            {
                // Log warning but don't throw - subscription may be expired or already deleted
                Serilog.Log.Warning(e, "Failed to delete subscription {SubscriptionId} for ScanId: {ScanId} from Graph API",
                    subscription.SubscriptionId, message.ScanId);
            }
        }

        // Clear the subscription info from the scan's AdditionalProperties
        var emptyList = new List<GraphSubscriptionCacheItem>();
        // Falls back to a literal empty JSON array if serialization returns null, so
        // AdditionalProperties is always set to an empty list.
        var serializedEmptyList = JsonParser<List<GraphSubscriptionCacheItem>>.Serialize(emptyList) ?? "[]";
        // Clears all entries even when some Graph deletions failed or were skipped above.
        await _scanCachedProvider.WriteToCacheAndFlushAsync(scan.Id, s => {s.AdditionalProperties = serializedEmptyList;}, cancellationToken);
    }

    /// <summary>
    /// Retrieves the site ID and list IDs using the Microsoft Graph API based on the storage source information.
    /// </summary>
    private static async Task<(string? siteId, List<string>? listIds)> GetSiteAndListIds(
        GraphServiceClient graphClient,
        GraphSource storageSource,
        CancellationToken cancellationToken)
    {
        // Returns (siteId, list IDs) on success; every failure returns a null siteId with an empty
        // list so the caller needs a single check.
        cancellationToken.ThrowIfCancellationRequested();

        // Resolve siteId
        Site? siteItem;
        // A site URL takes precedence over a site display name; the name lookup pages through all
        // sites the client can reach.
        if (!string.IsNullOrWhiteSpace(storageSource.GroupUrl))
            siteItem = await GetSiteByUrl(graphClient, storageSource.GroupUrl, cancellationToken);
        else if (!string.IsNullOrWhiteSpace(storageSource.Group))
            siteItem = await GetSiteByNamePaginated(graphClient, storageSource.Group, cancellationToken);
        else
        {
            Serilog.Log.Error("Storage source site name and site URL are both null or empty");
            return (null, new List<string>());
        }

        var siteId = siteItem?.Id;
        // A site without an Id counts as not found.
        if (string.IsNullOrWhiteSpace(siteId) || siteItem == null)
            return (null, new List<string>());

        Serilog.Log.Information("Site found. DisplayName: {DisplayName}. Id: {SiteId}",
            siteItem.DisplayName, siteId);

        //get all doc libraries from site if specific doc library not specified
        if (storageSource.Member == null || string.IsNullOrWhiteSpace(storageSource.Member.NameUrl) || string.IsNullOrWhiteSpace(storageSource.Member.Name))
        {
            Serilog.Log.Debug("No specific document library specified. Retrieving all document libraries for site {SiteId}", siteId);
            // Without a fully named library, every list is fetched and only those whose template
            // equals "documentLibrary" (ignoring case) are kept; the == true test also drops lists
            // with no ListProp or template.
            var libraryLists = await GetAllListsPaginated(graphClient, siteId, cancellationToken);
            // use extracted constant for library template check
            var libraryListIds = libraryLists
                .Where(l => l.ListProp?.Template?.Equals(DocumentLibraryTemplate, StringComparison.OrdinalIgnoreCase) == true)
                .Select(l => l.Id)
                .Where(id => !string.IsNullOrWhiteSpace(id))
                .ToList();

            // An empty result is only logged here; the caller turns the empty list into an error
            // response.
            if (libraryListIds.Count == 0)
            {
                Serilog.Log.Error("No document libraries found in site {DisplayName}. Total lists discovered: {Count} Discovered lists: {Lists}",
                    storageSource.Group, libraryLists.Count, string.Join(", ", libraryLists.Select(l => $"{l.DisplayName}   ({l.ListProp?.Template})   ({l.Id})")));
            }
            else
            {
                Serilog.Log.Information("Document libraries filtered. Count: {Count}. Ids: {ListOfIds}",
                    libraryListIds.Count, string.Join(", ", libraryListIds));
            }

            // The null-forgiving operator only silences nullability, since blank IDs were already
            // filtered out.
            return (siteId, libraryListIds!);
        }

        var docLibName = !string.IsNullOrWhiteSpace(storageSource.Member.NameUrl) ? storageSource.Member.NameUrl : storageSource.Member.Name;

        Serilog.Log.Debug("Retrieving specified document library {LibraryName} for site {SiteId}", docLibName, siteId);
        try
        {
            // The library name goes straight into the Lists indexer, so the lookup relies on Graph
            // resolving that name in the request path.
            var list = await graphClient.Sites[siteId].Lists[docLibName].GetAsync(cancellationToken: cancellationToken);
            // A list that comes back without an Id is treated the same as a missing list.
            if (list?.Id == null)
            {
                Serilog.Log.Error("Document library with name {LibraryName} not found in site {SiteId}",
                    docLibName, siteId);
                return (null, new List<string>());
            }

            Serilog.Log.Information("Document library {DocLibName} found in site {SiteDisplayName}. Id: {ListId}",
                docLibName, storageSource.Group, list.Id);

            return (siteId, new List<string> { list.Id });
        }
        catch (ODataError odataError)
        {
            // Only ODataError is caught; other exceptions from the list lookup reach the caller.
            Serilog.Log.Error(odataError, "Error retrieving document library '{LibraryName}' from Graph API for site '{SiteId}'. The library may have been deleted.", docLibName, siteId);
            return (null, new List<string>());
        }
    }

    /// <summary>
    /// Retrieves a specific SharePoint site by its URL using Microsoft Graph API.
    /// </summary>
    internal static async Task<Site?> GetSiteByUrl(GraphServiceClient graphClient, string siteUrl, CancellationToken cancellationToken)
    {
        // Turns an absolute site URL into the "host:path" key that Graph accepts as a site
        // identifier.
        cancellationToken.ThrowIfCancellationRequested();

        Serilog.Log.Debug("Start retrieving site");

        try
        {
            // Validate and parse the URL
            if (!Uri.TryCreate(siteUrl, UriKind.Absolute, out var uri))
            {
                Serilog.Log.Error("Invalid site URL format: {SiteUrl}", siteUrl);
                return null;
            }

            // Extract the host and path (UnescapeDataString to avoid double-encoding by PathEscapeDataString)
            var path = Uri.UnescapeDataString(uri.AbsolutePath);
            // Example: a URL with host h and path /sites/Team%20A becomes "h:/sites/Team A", since
            // the path is unescaped first so it is not encoded twice when the request is built.
            var siteIdSearch = uri.Host + ":" + path;

            // Prepend the URL to the BaseUrl
            var site = await graphClient.Sites[siteIdSearch].GetAsync(cancellationToken: cancellationToken);
            // A null site is logged but still returned as null, the same result as an invalid URL
            // or an ODataError.
            if (site == null)
            {
                Serilog.Log.Error("No site found with URL '{SiteUrl}'", siteUrl);
            }

            return site;
        }
        catch (ODataError odataError)
        {
            Serilog.Log.Error(odataError, "Error retrieving site from Graph API by URL '{SiteUrl}'", siteUrl);
            return null;
        }
    }

    /// <summary>
    /// Retrieves a specific SharePoint site by its display name using Microsoft Graph API.
    /// </summary>
    internal static async Task<Site?> GetSiteByNamePaginated(GraphServiceClient graphClient, string siteName,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        Serilog.Log.Debug("Start retrieving sites");

        // Collects every page before matching, so the whole site list is loaded even when the
        // match is on the first page.
        var allSites = new List<Site>();

        try
        {
            // Get all accessible sites with pagination
            var sitesResponse = await graphClient.Sites.GetAsync(cancellationToken: cancellationToken);

            // Each page is added only when its Value is not null; the loop continues as long as a
            // page carries a next link.
            if (sitesResponse?.Value != null)
            {
                allSites.AddRange(sitesResponse.Value);
            }

            // Follow pagination links
            while (!string.IsNullOrWhiteSpace(sitesResponse?.OdataNextLink))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The next link is used as an absolute URL; cancellation is checked before each
                // extra page.
                sitesResponse = await graphClient.Sites.WithUrl(sitesResponse.OdataNextLink)
                    .GetAsync(cancellationToken: cancellationToken);
                if (sitesResponse?.Value != null)
                {
                    allSites.AddRange(sitesResponse.Value);
                }
            }
        }
        catch (ODataError odataError)
        {
            Serilog.Log.Error(odataError, "Error retrieving sites from Graph API while searching for site '{SiteName}'",
                siteName);
            // An ODataError on any page returns null, dropping the sites already collected.
            return null;
        }

        // Log all discovered sites
        Serilog.Log.Debug("Sites retrieved. Count: {Count}", allSites.Count);
        Serilog.Log.Debug("All discovered sites: {Sites}", string.Join(", ", allSites.Select(s => s.DisplayName)));

        // Search for exact match (case-insensitive)
        var site = allSites.FirstOrDefault(s =>
            string.Equals(s.DisplayName, siteName, StringComparison.OrdinalIgnoreCase));

        // The first site whose DisplayName equals the name (ignoring case) wins, so duplicate
        // display names resolve to whichever Graph listed first.
        if (site != null)
        {
            return site;
        }

        Serilog.Log.Error("No site found with display name '{DisplayName}'. Total sites discovered: {Count}" +
                          "List of discovered sites: {Sites}",
            siteName, allSites.Count, string.Join(", ", allSites.Select(s => s.DisplayName)));

        return null;
    }


    /// <summary>
    /// Retrieves all lists (SharePoint lists and document libraries) for a specific site. lists do not need resolving
    /// </summary>
    internal static async Task<List<List>> GetAllListsPaginated(GraphServiceClient graphClient, string siteId,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var allLists = new List<List>();

        try
        {
            // Follows next links the same way as GetSiteByNamePaginated, but against the lists of
            // one site.
            var listsResponse = await graphClient.Sites[siteId].Lists.GetAsync(cancellationToken: cancellationToken);

            if (listsResponse?.Value != null)
            {
                allLists.AddRange(listsResponse.Value);
            }

            // A page that returns null ends the loop, because a null response has no next link.
            while (!string.IsNullOrWhiteSpace(listsResponse?.OdataNextLink))
            {
                cancellationToken.ThrowIfCancellationRequested();

                listsResponse = await graphClient.Sites[siteId].Lists.WithUrl(listsResponse.OdataNextLink)
                    .GetAsync(cancellationToken: cancellationToken);

                if (listsResponse?.Value != null)
                {
                    allLists.AddRange(listsResponse.Value);
                }
            }
        }
        catch (ODataError odataError)
        {
            Serilog.Log.Error(odataError, "Error retrieving lists from Graph API for site '{SiteId}'", siteId);
            // On an ODataError the lists gathered so far are returned, so the caller may see a
            // partial set rather than nothing.
            return allLists;
        }

        // Log all discovered lists
        Serilog.Log.Debug("Lists retrieved. Count: {Count}", allLists.Count);
        Serilog.Log.Debug("All discovered lists, template and ID: {Lists}",
            string.Join(", ", allLists.Select(l => $"{l.DisplayName} ({l.ListProp?.Template}) ({l.Id})")));

        return allLists;
    }

    /// <summary>
    /// Retrieves or initializes the delta link for a specific SharePoint list.
    /// Traverses all pages to find the delta link.
    /// A pageable delta response carries an "@odata.nextLink" until the last page, which carries the "@odata.deltaLink".
    ///         The deltaToken is the last part of the odataDeltaLink after the endpoint:
    ///         e.g. odataDeltaLink: https://graph.microsoft.com/v1.0/sites/{siteId}/lists/{listId}/items/delta?$token={{deltaToken}}
    /// </summary>
    private static async Task<(DateTime deltaLinkExpiry, string? deltaLink)> GetDeltaLink(
        GraphServiceClient graphClient,
        string siteId,
        string listId,
        string? existingDeltaLink,
        CancellationToken cancellationToken)
    {
        // The 7-day expiry is set locally, not read from the Graph response, and is the value that
        // Execute later compares against DeltaLinkRenewalThreshold.
        var deltaLinkExpiry = DateTime.UtcNow.AddDays(7);
        string? deltaLink = null;

        try
        {
                // Initial request: /items/delta  OR  subsequent next-link request

            var requestUrl = !string.IsNullOrWhiteSpace(existingDeltaLink)
                ? existingDeltaLink
                : $"{graphClient.RequestAdapter.BaseUrl}/sites/{siteId}/lists/{listId}/items/delta?token=latest";
            
            // Renewal sends the stored delta link as the request URL; first creation queries the
            // list's items/delta with token=latest, so it starts from the current state.
            var deltaRequestBuilder = new DeltaRequestBuilder(requestUrl, graphClient.RequestAdapter);
            
            var deltaResponse = await deltaRequestBuilder.GetAsDeltaGetResponseAsync(cancellationToken: cancellationToken);

            // A null first response returns a null link with the 7-day expiry, and callers check
            // only the link.
            if (deltaResponse == null)
            {
                Serilog.Log.Error("Delta response is null for site {SiteId} and list {ListId}", siteId, listId);
                return (deltaLinkExpiry, null);
            }

            var currentResponse = deltaResponse;

            // Traverse all pages until we find the delta link
            while (currentResponse != null)
            {
                // Check if this page has the delta link
                if (!string.IsNullOrWhiteSpace(currentResponse.OdataDeltaLink))
                {
                    // The first page that carries a delta link ends the traversal; pages before it
                    // only supply next links.
                    deltaLink = currentResponse.OdataDeltaLink;
                    break;
                }

                // If no next link, we've reached the end
                if (string.IsNullOrWhiteSpace(currentResponse.OdataNextLink))
                {
                    // A page with neither a delta link nor a next link ends the loop with
                    // deltaLink still null.
                    break;
                }

                // Request next link
                var nextPageRequest = new DeltaRequestBuilder(currentResponse.OdataNextLink, graphClient.RequestAdapter);
                // A null page ends the while loop through its own condition, leaving deltaLink
                // null.
                currentResponse = await nextPageRequest.GetAsDeltaGetResponseAsync(cancellationToken: cancellationToken);

                if (currentResponse == null)
                {
                    Serilog.Log.Warning("Next page request returned null for site {SiteId} and list {ListId}", siteId, listId);
                }
            }

            // Reached when the pages ran out without a delta link, including the null-page case
            // above.
            if (string.IsNullOrWhiteSpace(deltaLink))
            {
                Serilog.Log.Error("Failed to retrieve delta link for site {SiteId} and list {ListId}", siteId, listId);
                return (deltaLinkExpiry, null);
            }

            return (deltaLinkExpiry, deltaLink);
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Error retrieving delta link for site {SiteId} and list {ListId}", siteId, listId);
            // Any exception, including cancellation, gives a null link with the current time as
            // expiry; callers check only the link.
            return (DateTime.UtcNow, null);
        }
    }
    /// <summary>
    /// Creates a Microsoft Graph subscription for change notifications on a SharePoint document library.
    /// Source: https://learn.microsoft.com/en-us/graph/webhooks-lifecycle
    /// https://learn.microsoft.com/en-us/graph/api/subscription-post-subscriptions?view=graph-rest-1.0&tabs=http
    /// And:
    /// -https://learn.microsoft.com/en-us/graph/change-notifications-delivery-webhooks?tabs=http
    /// -https://learn.microsoft.com/en-us/sharepoint/dev/apis/webhooks/overview-sharepoint-webhooks
    /// -https://learn.microsoft.com/en-us/graph/tutorial-change-notifications-onedrive
    /// -https://learn.microsoft.com/en-us/graph/best-practices-concept#subscriptions
    /// </summary>
    private static async Task<(DateTime subscriptionExpiry, string? subscriptionId)> CreateGraphSubscription(
        GraphServiceClient graphClient,
        string subscriptionUrl,
        string siteId,
        string listId,
        CancellationToken cancellationToken)
    {

        try
        {
            Serilog.Log.Information("Creating graph subscription for site {SiteId}, list {ListId}, subscription URL {SubscriptionUrl}",
                siteId, listId, subscriptionUrl);
            // The stored expiry and the requested ExpirationDateTime both use now plus 30 days,
            // but from separate clock reads. The value returned is the local one, not an expiry
            // read from the response.
            var subscriptionExpiry = DateTime.UtcNow.AddDays(30);
            // Notifications are requested for "updated" changes on the list resource, and they are
            // sent to the webhook URL built by the caller.
            var subscription = new Subscription
            {
                ChangeType = "updated",
                NotificationUrl = subscriptionUrl,
                Resource = $"/sites/{siteId}/lists/{listId}/",
                ExpirationDateTime = DateTimeOffset.UtcNow.AddDays(30)
            };
            // A null response is turned into an exception, which the catch below turns into a null
            // subscription ID.
            var response = await graphClient.Subscriptions.PostAsync(subscription, cancellationToken: cancellationToken) ??
                           throw new InvalidOperationException("Failed to create graph subscription");
            Serilog.Log.Information("Graph subscription created. Site: {SiteId}. DocumentLibrary: {ListId}. URL: {SubscriptionUrl}. SubscriptionId: {SubscriptionId}. Expiry: {Expiry}", siteId, listId, subscriptionUrl, response.Id, subscriptionExpiry);
            return (subscriptionExpiry, response.Id);

        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Error creating graph subscription for site {SiteId}, list {ListId}, subscription URL {SubscriptionUrl}", siteId, listId, subscriptionUrl);
            // Every failure, including cancellation, comes back as a null ID with the current
            // time, so callers only need a null check.
            return (DateTime.UtcNow, null);
        }
    }

    /// <summary>
    /// Sets a GraphSubscriptionCacheItem in the scan's AdditionalProperties. GraphSubscriptionCacheItems are needed to delete the subscription later
    /// handles multiple GraphSubscriptionCacheItems in AdditionalProperties by appending multiple subscriptions's GraphSubscriptionCacheItems or replacing the one of the same document library (a renewed subscription has a new SubscriptionId)
    /// AdditionalProperties is a JSON string containing a list of GraphSubscriptionCacheItems
    /// </summary>
    private async Task SetGraphSubscriptionCacheItem(
        GraphSubscriptionCacheItem graphSubscriptionCacheItem,
        ScanDto scan,
        CancellationToken cancellationToken)
    {
        // Reloads the scan by Id instead of using the passed object, so entries written earlier in
        // the same request or run are merged instead of being overwritten.
        var scanDto = await _scanCachedProvider.GetById(scan.Id, cancellationToken);
        if (scanDto == null)
        {
            Serilog.Log.Error("Failed to retrieve scan for subscription update ScanId: {ScanId}", graphSubscriptionCacheItem.ScanId);
            return;
        }
        // Unparseable or empty AdditionalProperties starts a new list, and any unreadable previous
        // content is replaced on write.
        var subscriptionList = JsonParser<List<GraphSubscriptionCacheItem>>.Deserialize(scanDto.AdditionalProperties ?? string.Empty) 
                               ?? new List<GraphSubscriptionCacheItem>();
        
        // Update existing or add new
        var existingIndex = subscriptionList.FindIndex(sub => sub.SiteId == graphSubscriptionCacheItem.SiteId && sub.ListId == graphSubscriptionCacheItem.ListId);
        // Entries are keyed by SiteId and ListId. Example: with a stored entry for (site1, listX),
        // a new item for (site1, listX) replaces it, and one for (site1, listY) is appended.
        if (existingIndex >= 0)
        {
            subscriptionList[existingIndex] = graphSubscriptionCacheItem;
        }
        else
        {
            subscriptionList.Add(graphSubscriptionCacheItem);
        }
        var serializedSubscriptionList = JsonParser<List<GraphSubscriptionCacheItem>>.Serialize(subscriptionList);
        
        
        // When serialization fails, nothing is written and the stored list stays as it was.
        if (string.IsNullOrWhiteSpace(serializedSubscriptionList))
        {
            Serilog.Log.Error("Failed to serialize GraphSubscriptionCacheItem list for ScanId: {ScanId}", graphSubscriptionCacheItem.ScanId);
            return;
        }

        // Writes through the cache and flushes, and the lambda replaces the whole
        // AdditionalProperties string with the merged list.
        await _scanCachedProvider.WriteToCacheAndFlushAsync(scan.Id, s => {s.AdditionalProperties = serializedSubscriptionList;}, cancellationToken);
    }
} 
