/*
 * Handles, for the single protocol given to the constructor, the storage and account RPCs and
 * messages that arrive on the "storages_specific_storage" exchange. StartAsync subscribes every
 * handler with queue and routing key derived from the protocol. Connection tests go through Test,
 * which turns the name and source into this worker's StorageMessage with Read and hands it to the
 * injected ITestStorageConnectionService. Account listings go through Sources, which wraps
 * EnumerateSources. Subclasses supply Read and may override the virtual hooks for location
 * comparison, content and source listing, credential checks, unit sources and partitions.
 */
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Text.Json;
using Storages = jalridex.mdss.storages;

namespace jalridex.mdss.discovery;

/// <summary>
/// Answers, for one worker's protocol, the RPCs the storages service (060) sends on "storages_specific_storage": a new
/// storage is accepted (or an edited one updated) when its connection test passes, a stored one is tested again, and a
/// storage is unique when no other storage of the same vendor points at the same location; an account's storages are
/// tested again and its storage units autodiscovered. Each worker reads its own storage message from the storage's
/// source and the account's credentials.
/// </summary>
public abstract class StoragesRpcService(EventBusServiceBase eventBusService, ITestStorageConnectionService testStorageConnectionService,
    StorageProtocolType protocolType, int categoryType) : IHostedService
{
    /// <summary>
    /// Every subscription made in StartAsync binds to this one exchange; the protocol only shows up
    /// in the queue and routing key names built by Options.
    /// </summary>
    private const string Exchange = "storages_specific_storage";

    /// <summary>
    /// Returns null when the name, source or credentials cannot form this protocol's storage
    /// message; Test then answers with an error and never contacts the storage.
    /// </summary>
    protected abstract StorageMessage? Read(string name, string source, string credentials);

    /// <summary>
    /// Both sources are parsed as JSON, so whitespace differences between two sources do not make
    /// their locations differ; a source that is not valid JSON throws.
    /// </summary>
    protected virtual bool SameLocation(Storages.StorageMessage storage, Storages.StorageMessage other) =>
        JToken.DeepEquals(JToken.Parse(storage.Source), JToken.Parse(other.Source));

    /// <summary>
    /// Id and name of each entry of the storage (its folder's files and subfolders, or its users where the storage is a
    /// user's drive); null where the protocol cannot list a storage's content.
    /// </summary>
    protected virtual Task<IEnumerable<(string Id, string Name)>?> EnumerateContent(StorageMessage storage, CancellationToken cancellationToken) =>
        Task.FromResult<IEnumerable<(string Id, string Name)>?>(null);

    /// <summary>
    /// Names of the sources (buckets, containers, shares …) the account's credentials reach; null where the protocol
    /// has no account sources. Throws when the credentials are refused.
    /// </summary>
    protected virtual Task<IEnumerable<string>?> EnumerateSources(string credentials, CancellationToken cancellationToken) =>
        Task.FromResult<IEnumerable<string>?>(null);

    /// <summary>
    /// Credentials hold when their sources can be listed; where the protocol has none, when they are a JSON object.
    /// </summary>
    protected virtual async Task<bool> CredentialsHold(string credentials, CancellationToken cancellationToken) =>
        await EnumerateSources(credentials, cancellationToken).ConfigureAwait(false) is not null || JToken.Parse(credentials) is JObject;

    /// <summary>
    /// Source of a storage on one of the account's storage units (as EnumerateSources names them); null where the
    /// protocol makes no storages from account units.
    /// </summary>
    protected virtual string? UnitSource(string unit) => null;

    /// <summary>
    /// A partition (folder) is valid when it neither is, holds nor lies in an existing one; no partition is the whole storage.
    /// </summary>
    protected virtual bool IsValidPartition(string? partition, IEnumerable<string?> existingPartitions)
    {
        // Each path is normalised to forward slashes, stripped of leading and trailing slashes and
        // given a single trailing slash: "a\b\" and "/a/b" both become "a/b/", and null or ""
        // becomes "/".
        static string Folder(string? p) => (p ?? string.Empty).Replace('\\', '/').Trim('/') + "/";
        // The trailing slash keeps a prefix test from matching a partial name: "ab/" does not
        // start with "a/", so "ab" and "a" can coexist, while "a/b/" starts with "a/" and is
        // refused.
        var folder = Folder(partition);
        // A "/" on either side (a whole-storage partition) conflicts with everything. With no
        // existing partitions, All returns true, so any partition is valid, including null.
        return existingPartitions.Select(Folder).All(e => !(e == "/" || folder == "/" || e.StartsWith(folder, StringComparison.Ordinal) || folder.StartsWith(e, StringComparison.Ordinal)));
    }

    /// <summary>
    /// Each subscription is awaited in turn, so a failing subscribe stops the start and leaves the
    /// later handlers unsubscribed.
    /// </summary>
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // Options appends the protocol to each prefix, so each protocol's worker gets its own
        // queue for the same request type.
        await eventBusService.SubscribeRpc<Storages.EnumerateStorageContentEvent, Storages.EnumerateStorageContentRpcResponse>(Options(Storages.StoragesEvents.EnumerateStorageContentPrefix), EnumerateStorageContent, cancellationToken).ConfigureAwait(false);
        await eventBusService.SubscribeRpc<Storages.EnumerateAccountSourcesEvent, Storages.EnumerateAccountSourcesRpcResponse>(Options(Storages.StoragesEvents.EnumerateAccountSourcesPrefix), EnumerateAccountSources, cancellationToken).ConfigureAwait(false);
        await eventBusService.SubscribeRpc<Storages.EnumerateAccountAvailableStorageUnitsEvent, Storages.EnumerateAccountAvailableStorageUnitsRpcResponse>(Options(Storages.AccountsEvents.EnumerateAccountAvailableStorageUnitsPrefix), EnumerateAccountAvailableStorageUnits, cancellationToken).ConfigureAwait(false);
        await eventBusService.SubscribeRpc<Storages.ValidateCredentialsEvent, Storages.ValidateCredentialsRpcResponse>(Options(Storages.StoragesEvents.ValidateCredentialsRequestPrefix), ValidateCredentials, cancellationToken).ConfigureAwait(false);
        await eventBusService.SubscribeRpc<Storages.ValidateStoragePartitionEvent, Storages.ValidateStoragePartitionRpcResponse>(Options(Storages.StoragesEvents.ValidateStoragePartitionEventRoutingKeyPrefix), ValidateStoragePartition, cancellationToken).ConfigureAwait(false);
        // These three are plain messages with no reply; their handlers answer, where they answer
        // at all, by publishing separate events.
        await eventBusService.SubscribeMessage<Storages.ValidateStorageEvent>(Options(Storages.StoragesEvents.ValidateStoragePrefix), ValidateStorage, cancellationToken).ConfigureAwait(false);
        await eventBusService.SubscribeMessage<Storages.TestStoragesSpecificEvent>(Options(Storages.StoragesEvents.TestStoragesPrefix), TestStorages, cancellationToken).ConfigureAwait(false);
        await eventBusService.SubscribeMessage<Storages.ProcessAccountStorageUnitsEvent>(Options(Storages.AccountsEvents.ProcessAccountStorageUnitsEventPrefix), ProcessAccountStorageUnits, cancellationToken).ConfigureAwait(false);
        await eventBusService.SubscribeRpc<Storages.CreateStorageEvent, Storages.CreateStorageRpcResponse>(Options(Storages.StoragesEvents.CreateStorageEventRoutingKeyPrefix), CreateStorage, cancellationToken).ConfigureAwait(false);
        await eventBusService.SubscribeRpc<Storages.TestingStorageConnectionEvent, Storages.TestingStorageConnectionRpcResponse>(Options(Storages.StoragesEvents.TestingStorageConnectionPrefix), TestStorageConnection, cancellationToken).ConfigureAwait(false);
        await eventBusService.SubscribeRpc<Storages.EditStorageEvent, Storages.EditStorageRpcResponse>(Options(Storages.StoragesEvents.EditStorageEventRoutingKeyPrefix), EditStorage, cancellationToken).ConfigureAwait(false);
        await eventBusService.SubscribeRpc<Storages.VerifyStorageUniquenessEvent, Storages.VerifyStorageUniquenessRpcResponse>(Options(Storages.StoragesEvents.VerifyStorageUniquenessEventRoutingKeyPrefix), VerifyStorageUniqueness, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Nothing is unsubscribed on stop.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public async Task<Storages.CreateStorageRpcResponse> CreateStorage(Storages.CreateStorageEvent request, CancellationToken cancellationToken)
    {
        var information = request.StorageInformation;
        // The new storage is only built after its connection test passes; credentials come from
        // the account message, not the storage information.
        var test = await Test(information.Name, information.Source, request.AccountMessage.Credentials, cancellationToken).ConfigureAwait(false);
        if (test.Result != RpcResponse.ResultType.Success)
        {
            // A failed test is passed through unchanged; no storage message is returned.
            return new Storages.CreateStorageRpcResponse { Result = test.Result, ResponseKey = test.ResponseKey, ResponseMessage = test.ResponseMessage };
        }

        // A fresh Guid becomes the id. StorageType combines the vendor's enum name, this worker's
        // categoryType and the integer values of protocol and vendor.
        return new Storages.CreateStorageRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            StorageMessage = new Storages.StorageMessage
            {
                Id = Guid.NewGuid().ToString(), Name = information.Name, Source = information.Source, StorageFunctionality = information.StorageFunctionality,
                StorageType = new Storages.StorageType(information.VendorType.ToString(), categoryType, (int)information.ProtocolType, (int)information.VendorType),
                StorageStatus = information.StorageStatus, AccountId = information.AccountId, GroupId = information.GroupId, WorkflowId = information.WorkflowId
            }
        };
    }

    public async Task<Storages.EditStorageRpcResponse> EditStorage(Storages.EditStorageEvent request, CancellationToken cancellationToken)
    {
        var information = request.StorageInformation;
        var storage = request.Storage;
        // A null source keeps the stored one. The replacement happens before the test, so the test
        // checks the location the storage will have after the edit.
        storage.Source = information.Source ?? storage.Source;
        var test = await Test(information.Name, storage.Source, request.AccountMessage.Credentials, cancellationToken).ConfigureAwait(false);
        if (test.Result != RpcResponse.ResultType.Success)
        {
            // When the test fails, the incoming storage has already had its source replaced, but
            // the response carries no storage.
            return new Storages.EditStorageRpcResponse { Result = test.Result, ResponseKey = test.ResponseKey, ResponseMessage = test.ResponseMessage };
        }

        // These fields are overwritten only after the test passes, and unconditionally, so a null
        // workflow id clears the stored one.
        storage.Name = information.Name;
        storage.StorageFunctionality = information.StorageFunctionality;
        storage.StorageStatus = information.StorageStatus;
        storage.WorkflowId = information.WorkflowId;
        // A blank group or account keeps the stored one, as the storages service reads it.
        storage.GroupId = string.IsNullOrWhiteSpace(information.GroupId) ? storage.GroupId : information.GroupId;
        storage.AccountId = string.IsNullOrWhiteSpace(information.AccountId) ? storage.AccountId : information.AccountId;
        return new Storages.EditStorageRpcResponse { Result = RpcResponse.ResultType.Success, UpdatedStorage = storage };
    }

    public async Task<Storages.TestingStorageConnectionRpcResponse> TestStorageConnection(Storages.TestingStorageConnectionEvent request, CancellationToken cancellationToken)
    {
        // Any failure passes its key and message through. StorageMessage echoes the request only
        // on success and is null otherwise.
        var test = await Test(request.StorageMessage.Name, request.StorageMessage.Source, request.AccountMessage.Credentials, cancellationToken).ConfigureAwait(false);
        return new Storages.TestingStorageConnectionRpcResponse
        {
            Result = test.Result, ResponseKey = test.ResponseKey, ResponseMessage = test.ResponseMessage,
            StorageMessage = test.Result == RpcResponse.ResultType.Success ? request.StorageMessage : null
        };
    }

    /// <summary>
    /// The storage is skipped by its own id, so an edited storage is not reported as a duplicate of
    /// its stored copy. Any other same-vendor storage with an equal location makes it not unique.
    /// </summary>
    public Task<Storages.VerifyStorageUniquenessRpcResponse> VerifyStorageUniqueness(Storages.VerifyStorageUniquenessEvent request, CancellationToken cancellationToken) =>
        Task.FromResult(new Storages.VerifyStorageUniquenessRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            IsUnique = !request.SameVendorTypeStorages.Any(s => s.Id != request.Storage.Id && SameLocation(request.Storage, s))
        });

    public async Task<Storages.EnumerateStorageContentRpcResponse> EnumerateStorageContent(Storages.EnumerateStorageContentEvent request, CancellationToken cancellationToken)
    {
        // The storage arrives as serialized JSON. Parsing, and the Read call that follows, run
        // outside the try, so a malformed payload throws to the caller instead of becoming an
        // error response.
        var storage = JObject.Parse(request.Storage);
        // Name and Source are looked up case-insensitively and fall back to empty strings, which
        // leaves Read to decide whether such a storage can be built.
        var message = Read((string?)storage.GetValue("Name", StringComparison.OrdinalIgnoreCase) ?? string.Empty,
            (string?)storage.GetValue("Source", StringComparison.OrdinalIgnoreCase) ?? string.Empty, request.AccountMessage.Credentials);
        try
        {
            // A null message and a protocol without content listing both end as null content and
            // give the same "not available" answer.
            var content = message is null ? null : await EnumerateContent(message, cancellationToken).ConfigureAwait(false);
            if (content is null)
            {
                return new Storages.EnumerateStorageContentRpcResponse { Result = RpcResponse.ResultType.Error, ResponseKey = "REST_API_MSG_ENUMERATE_STORAGE_LOCATIONS_FAILED_LOCATION_RETRIEVING_NOT_AVAILABLE", ResponseMessage = "Retrieving the content of this storage is not available" };
            }

            // A filter is read only when Content is a JSON object; any other kind, such as null or
            // an undefined element, means no filtering.
            var filter = request.Content.ValueKind == JsonValueKind.Object ? request.Content.Deserialize<Storages.StorageFilter>() : null;
            // An empty filter keeps every entry. ById needs a case-insensitive exact id match;
            // otherwise the name must contain the text, so the filter "rep" keeps "Reports". Each
            // entry is sent as an object with only Id and Name.
            return new Storages.EnumerateStorageContentRpcResponse
            {
                Result = RpcResponse.ResultType.Success,
                ContentCollection = content.Where(c => string.IsNullOrEmpty(filter?.Filter) || (filter.FilterType == Storages.FilterType.ById
                        ? string.Equals(c.Id, filter.Filter, StringComparison.OrdinalIgnoreCase) : c.Name.Contains(filter.Filter, StringComparison.OrdinalIgnoreCase)))
                    .Select(c => JsonSerializer.SerializeToElement(new { c.Id, c.Name })).ToList()
            };
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // Cancellation is excluded from the catch, so a cancelled request propagates instead
            // of being answered as a failure.
            Log.Error(e, "Unable to enumerate the content of storage {StorageName}", message?.Name);
            return new Storages.EnumerateStorageContentRpcResponse { Result = RpcResponse.ResultType.Error, ResponseKey = "REST_API_MSG_REQUEST_STORAGE_LOCATIONS_FAILED", ResponseMessage = "Content of the storage cannot be retrieved" };
        }
    }

    public async Task<Storages.EnumerateAccountSourcesRpcResponse> EnumerateAccountSources(Storages.EnumerateAccountSourcesEvent request, CancellationToken cancellationToken)
    {
        // Sources has already turned exceptions and unsupported protocols into result fields, so
        // this handler only copies them across.
        var sources = await Sources(request.AccountMessage.Credentials, cancellationToken).ConfigureAwait(false);
        return new Storages.EnumerateAccountSourcesRpcResponse { Result = sources.Result, ResponseKey = sources.ResponseKey, ResponseMessage = sources.ResponseMessage, Sources = sources.Names };
    }

    public async Task<Storages.EnumerateAccountAvailableStorageUnitsRpcResponse> EnumerateAccountAvailableStorageUnits(Storages.EnumerateAccountAvailableStorageUnitsEvent request, CancellationToken cancellationToken)
    {
        // Each reachable source becomes an AccountStorage whose only set field is
        // AutodiscoverySource. On failure ContentCollection is null, not empty.
        var sources = await Sources(request.Credentials, cancellationToken).ConfigureAwait(false);
        return new Storages.EnumerateAccountAvailableStorageUnitsRpcResponse
        {
            Result = sources.Result, ResponseKey = sources.ResponseKey, ResponseMessage = sources.ResponseMessage,
            ContentCollection = sources.Names?.Select(name => JsonSerializer.SerializeToElement(new Storages.AccountStorage { AutodiscoverySource = name })).ToList()
        };
    }

    public async Task<Storages.ValidateCredentialsRpcResponse> ValidateCredentials(Storages.ValidateCredentialsEvent request, CancellationToken cancellationToken)
    {
        // Inline credentials take precedence; the uploaded file's content is used only when they
        // are null or blank.
        var credentials = string.IsNullOrWhiteSpace(request.Credentials) ? request.ContentOfCredentialsFile : request.Credentials;
        try
        {
            // Blank credentials skip the check entirely. With the default CredentialsHold,
            // credentials that are not JSON throw while parsing and land in the catch below.
            if (!string.IsNullOrWhiteSpace(credentials) && await CredentialsHold(credentials, cancellationToken).ConfigureAwait(false))
            {
                // On success the chosen credentials, possibly the file's content, are returned so
                // the caller stores the value that was actually checked.
                return new Storages.ValidateCredentialsRpcResponse { Result = RpcResponse.ResultType.Success, Credentials = credentials };
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Log.Error(e, "Credentials of a {ProtocolType} account were refused", protocolType);
        }

        // Refused credentials, blank credentials and a check that threw all end in this same
        // error.
        return new Storages.ValidateCredentialsRpcResponse { Result = RpcResponse.ResultType.Error, ResponseKey = "REST_API_MSG_ACCOUNT_ERROR", ResponseMessage = "The account's credentials are not valid" };
    }

    /// <summary>
    /// Comparison is purely local through IsValidPartition; the storage is never contacted, and the
    /// response is always Success with the verdict in IsValid.
    /// </summary>
    public Task<Storages.ValidateStoragePartitionRpcResponse> ValidateStoragePartition(Storages.ValidateStoragePartitionEvent request, CancellationToken cancellationToken) =>
        Task.FromResult(new Storages.ValidateStoragePartitionRpcResponse { Result = RpcResponse.ResultType.Success, IsValid = IsValidPartition(request.StoragePartition, request.ExistingStoragePartitions) });

    /// <summary>
    /// A discovered storage is valid when no other storage of its vendor covers its location; the answer goes back as
    /// ValidateStorageFinishedEvent (the storage keeps the id of the storage it replaces, none when new).
    /// </summary>
    public async Task ValidateStorage(Storages.ValidateStorageEvent request, CancellationToken cancellationToken)
    {
        // The storage is built with the outdated storage's id, or an empty id when it is new, so
        // the finished event can replace the existing record.
        var storage = ToStorageMessage(request.StorageInformation, request.OutdatedStorage?.Id, request.AccountId, request.GroupId);
        // With no outdated storage the id comparison is against null, which removes no candidate,
        // so every same-vendor storage is compared by location.
        var valid = !request.SameVendorTypeStorages.Any(s => s.Id != request.OutdatedStorage?.Id && SameLocation(storage, s));
        // Exactly one ValidateStorageFinishedEvent is published per request. It carries the
        // storage only when valid, and REST_API_MSG_ALREADY_EXISTS otherwise.
        await eventBusService.PublishMessage(new Storages.ValidateStorageFinishedEvent
        {
            TenantId = request.TenantId, StorageMessage = valid ? storage : null, AccountId = request.AccountId, GroupId = request.GroupId, ProtocolType = request.ProtocolType,
            Response = valid ? new AsyncResponse { Result = AsyncResponse.ResultType.Success, ResponseKey = string.Empty, ResponseMessage = string.Empty }
                : new AsyncResponse { Result = AsyncResponse.ResultType.Error, ResponseKey = "REST_API_MSG_ALREADY_EXISTS", ResponseMessage = "A storage with the same location already exists" }
        }, Storages.StoragesEvents.GetOptions(Storages.StoragesEvents.ValidateStorageFinished), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Tests again each storage of an account whose settings changed (the storages service set them NotTested); each
    /// result goes back as TestStorageFinishedEvent, Operational or Error with the test's response key.
    /// </summary>
    public async Task TestStorages(Storages.TestStoragesSpecificEvent request, CancellationToken cancellationToken)
    {
        // Storages are tested one after another, and each result is published before the next test
        // starts.
        foreach (var storage in request.StoragesMessage)
        {
            RpcResponse test;
            try
            {
                // An exception from one storage's test is turned into an error result, so the
                // remaining storages are still tested and reported.
                test = await Test(storage.Name, storage.Source, request.AccountMessage.Credentials, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                Log.Error(e, "Unable to test storage {StorageId}", storage.Id);
                // This response key becomes the status message of the Error status published
                // below.
                test = new RpcResponse { Result = RpcResponse.ResultType.Error, ResponseKey = "REST_API_MSG_TEST_STORAGE_FAILED" };
            }

            // On success the status is the one Operational() returns; on error the status message
            // is the test's response key, not its text.
            await eventBusService.PublishMessage(new Storages.TestStorageFinishedEvent
            {
                TenantId = request.TenantId, StorageId = storage.Id,
                StorageStatus = test.Result == RpcResponse.ResultType.Success ? Storages.StorageStatus.Operational()
                    : new Storages.StorageStatus { StatusType = (int)Storages.StatusType.Error, Message = test.ResponseKey }
            }, Storages.StoragesEvents.GetOptions(Storages.StoragesEvents.TestStorageFinishedEvent), cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Account autodiscovery: each storage unit the account's credentials reach that no storage of the account covers
    /// yet is asked to be added (AddStorageRequestEvent; the storages service then validates, tests and saves it).
    /// </summary>
    public async Task ProcessAccountStorageUnits(Storages.ProcessAccountStorageUnitsEvent request, CancellationToken cancellationToken)
    {
        // Units are the same source names EnumerateAccountSources returns for these credentials.
        var units = await Sources(request.Credentials, cancellationToken).ConfigureAwait(false);
        // When the sources cannot be listed, the failure is only logged and nothing is published.
        if (units.Names is null)
        {
            Log.Error("Storage units of account {AccountId} cannot be processed: {Reason}", request.AccountId, units.ResponseMessage);
            return;
        }

        foreach (var unit in units.Names)
        {
            // UnitSource depends only on the protocol, so a null here for the first unit means no
            // unit can become a storage, and the loop stops.
            if (UnitSource(unit) is not { } source)
            {
                Log.Error("Storage units of {ProtocolType} accounts cannot be added as storages", protocolType);
                return;
            }

            // Discovered units are always proposed as Scan storages in NotTested status. A missing
            // vendor type falls back to the enum's default value.
            var information = new Storages.StorageInformation
            {
                Name = unit, Source = source, StorageFunctionality = "Scan", VendorType = request.VendorType ?? default, ProtocolType = (Storages.ProtocolType)protocolType,
                GroupId = request.GroupId, AccountId = request.AccountId, StorageStatus = new Storages.StorageStatus { StatusType = (int)Storages.StatusType.NotTested }
            };
            // The candidate is compared by location with every storage the account already has;
            // only uncovered units are requested, so a second run does not request them again.
            if (!request.Storages.Any(s => SameLocation(ToStorageMessage(information, null, request.AccountId, request.GroupId), s)))
            {
                await eventBusService.PublishMessage(new Storages.AddStorageRequestEvent { TenantId = request.TenantId, StorageInformation = information, GroupId = request.GroupId, AccountId = request.AccountId },
                    Storages.StoragesEvents.GetOptions(Storages.StoragesEvents.AddStorageRequest), cancellationToken).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Shared by ValidateStorage and ProcessAccountStorageUnits so that both build the message
    /// exactly as CreateStorage does; null id and source become empty strings.
    /// </summary>
    private Storages.StorageMessage ToStorageMessage(Storages.StorageInformation information, string? id, string accountId, string groupId) => new()
    {
        Id = id ?? string.Empty, Name = information.Name, Source = information.Source ?? string.Empty,
        StorageFunctionality = information.StorageFunctionality, StorageStatus = information.StorageStatus, WorkflowId = information.WorkflowId,
        StorageType = new Storages.StorageType(information.VendorType.ToString(), categoryType, (int)information.ProtocolType, (int)information.VendorType),
        AccountId = accountId, GroupId = groupId
    };

    /// <summary>
    /// Returns the listing as a tuple so callers can copy result, key and message into their own
    /// response types without throwing.
    /// </summary>
    private async Task<(RpcResponse.ResultType Result, string? ResponseKey, string? ResponseMessage, IEnumerable<string>? Names)> Sources(string credentials, CancellationToken cancellationToken)
    {
        try
        {
            // ToList enumerates the names inside the try, so an error raised by a lazily evaluated
            // listing is caught here too. A null listing means the protocol has no account
            // sources.
            return await EnumerateSources(credentials, cancellationToken).ConfigureAwait(false) is { } names
                ? (RpcResponse.ResultType.Success, null, null, names.ToList())
                : (RpcResponse.ResultType.Error, "REST_API_MSG_NOT_SUPPORTED", "This storage type has no account sources", null);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // Exceptions from the listing, including refused credentials, become
            // REST_API_MSG_ACCOUNT_ERROR; cancellation still propagates.
            Log.Error(e, "Unable to enumerate the sources of a {ProtocolType} account", protocolType);
            return (RpcResponse.ResultType.Error, "REST_API_MSG_ACCOUNT_ERROR", "Sources of the account cannot be retrieved", null);
        }
    }

    private async Task<RpcResponse> Test(string name, string source, string credentials, CancellationToken cancellationToken)
    {
        // Read runs without a catch, so an exception it throws reaches the caller. CreateStorage,
        // EditStorage and TestStorageConnection let it propagate, while TestStorages turns it into
        // an error status.
        var storage = Read(name, source, credentials);
        if (storage is null)
        {
            return new RpcResponse { Result = RpcResponse.ResultType.Error, ResponseKey = "REST_API_MSG_TEST_STORAGE_FAILED", ResponseMessage = "Storage information cannot be read" };
        }

        // Every result other than Success from the connection test is mapped to Error, with its
        // key and message kept.
        var validation = await testStorageConnectionService.TestConnection(storage, cancellationToken).ConfigureAwait(false);
        return new RpcResponse
        {
            Result = validation.Result == StorageValidationRpcResponse.ResultType.Success ? RpcResponse.ResultType.Success : RpcResponse.ResultType.Error,
            ResponseKey = validation.ResponseKey, ResponseMessage = validation.ResponseMessage
        };
    }

    /// <summary>
    /// The queue name is the routing key plus "_queue". For each handler, both append the
    /// protocol's enum name to the event's prefix.
    /// </summary>
    private EventBusOptions Options(string prefix) =>
        Storages.StoragesEvents.GetDirectEventBusOptions($"{prefix}{protocolType}_queue", Exchange, $"{prefix}{protocolType}");
}
