/*
 * Connects this service to the message bus: each method either registers a handler for an incoming
 * event or sends an outgoing one, and passes the work to the EventBus inherited from
 * EventBusServiceBase. Most methods follow the same three steps: check the cancellation token,
 * build bus options, then make one call to SubscribeRpc, Subscribe, PublishRpc or Publish. Options
 * come from one of two places. Most come from a named lookup on a per-domain events class:
 * storages, groups, accounts, workflows, scans or the job dispatcher. The rest come from
 * GetDirectEventBusOptions, whose routing key and event name include the message's ProtocolType,
 * so each request reaches the handler for that protocol. The class keeps no state of its own
 * beyond what the base holds.
 */
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service;

/// <summary>
/// Sealed, so no subclass can override the routing below.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Pure infrastructure delegation — subscribes/publishes to EventBus with no business logic. Tested indirectly via integration.")]
internal sealed class EventBusService : EventBusServiceBase, IEventBusService, IEventBusAutodiscoveryService, IAsyncDisposable, IGetTelemetryEventBusService
{
    /// <summary>
    /// The factory goes straight to the base constructor, which supplies the EventBus that every
    /// method uses; this class declares no fields, so all connection state lives in the base.
    /// </summary>
    public EventBusService(IEventBusFactory eventBusFactory)
    : base(eventBusFactory)
    {
    }

    /// <summary>
    /// Registers callbackFunction as a request-reply handler. The callback returns an
    /// AddStorageRpcResponse for each AddStorageEvent it is given. The storage subscriptions that
    /// follow differ only in event type and lookup key.
    /// </summary>
    public async Task SubscribeToAddStorageEvent(
        Func<AddStorageEvent, CancellationToken, Task<AddStorageRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        // Throws OperationCanceledException before any options are looked up, so a token that is
        // already cancelled never reaches the bus and no subscription is made; the same guard
        // opens most methods here.
        cancellationToken.ThrowIfCancellationRequested();
        // The key is a literal string and is not derived from the type, so renaming
        // AddStorageEvent does not change which route is used.
        var options = StoragesEvents.GetOptions("AddStorageEvent");
        // Awaiting here makes the method complete only when the bus call does, and any exception
        // from the bus reaches the caller.
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToUpdateStorageEvent(
        Func<UpdateStorageEvent, CancellationToken, Task<UpdateStorageRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = StoragesEvents.GetOptions("UpdateStorageEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToDeleteStorageEvent(
        Func<DeleteStorageEvent, CancellationToken, Task<DeleteStorageRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = StoragesEvents.GetOptions("DeleteStorageEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Import requests use the same request-reply pattern; only the key and the event and response
    /// types differ.
    /// </summary>
    public async Task SubscribeToImportStorageEvent(
        Func<ImportStorageEvent, CancellationToken, Task<ImportStorageRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = StoragesEvents.GetOptions("ImportStorageEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Database queries on storages arrive as request-reply too, so the callback's
    /// StorageDbQueryRpcResponse is the reply to each query.
    /// </summary>
    public async Task SubscribeToStorageDbQueryEvent(
        Func<StorageDbQueryEvent, CancellationToken, Task<StorageDbQueryRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = StoragesEvents.GetOptions("StorageDbQueryEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Sends a request through a WorkflowsEvents route and waits for the typed reply, which is
    /// returned unchanged.
    /// </summary>
    public async Task<GetMultipleWorkflowsResponse> PublishGetWorkflows
            (GetMultipleWorkflowsEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The literal alone selects the route; it is singular while the message type is plural, so
        // editing it to match the type name changes where the request goes.
        var options = WorkflowsEvents.GetOptions("GetMultipleWorkflowEvent");
        return
            await EventBus.PublishRpc<GetMultipleWorkflowsEvent, GetMultipleWorkflowsResponse>
            (message, options, cancellationToken);
    }

    /// <summary>
    /// Sends a create request to the handler for the message's protocol and returns that handler's
    /// reply.
    /// </summary>
    public async Task<CreateStorageRpcResponse> PublishCreateStorageRpcEvent
            (CreateStorageEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // If message.ProtocolType.ToString() yields X, the routing key is create_storage_X_queue
        // and the event name is create_storage_X, both on the storages_specific_storage exchange.
        // ProtocolType therefore has to be set before the call. Every protocol-specific publish
        // below uses this scheme with its own prefix.
        var eventBusOptions = StoragesEvents.GetDirectEventBusOptions($"create_storage_{message.ProtocolType.ToString()}_queue",
            "storages_specific_storage",
            $"create_storage_{message.ProtocolType.ToString()}");

        // PublishRpc is typed on both request and response, and the awaited reply is handed back
        // to the caller as is.
        return await EventBus.PublishRpc<CreateStorageEvent, CreateStorageRpcResponse>(message, eventBusOptions, cancellationToken);
    }

    public async Task<EditStorageRpcResponse> PublishEditStorageRpcEvent(
        EditStorageEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // For protocol X this gives edit_storage_X_queue and edit_storage_X, on the same exchange
        // as create.
        var eventBusOptions = StoragesEvents.GetDirectEventBusOptions($"edit_storage_{message.ProtocolType.ToString()}_queue",
            "storages_specific_storage",
            $"edit_storage_{message.ProtocolType.ToString()}");

        return await EventBus.PublishRpc<EditStorageEvent, EditStorageRpcResponse>(message, eventBusOptions, cancellationToken);
    }

    /// <summary>
    /// Asks the protocol-specific handler whether a storage is unique and returns its reply.
    /// </summary>
    public async Task<VerifyStorageUniquenessRpcResponse> PublishVerifyStorageUniquenessRpcEvent(
        VerifyStorageUniquenessEvent message,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Routing key and event name share the verify_storage_uniqueness_ prefix plus the protocol
        // text; they differ only by the _queue suffix.
        var eventBusOptions = StoragesEvents.GetDirectEventBusOptions($"verify_storage_uniqueness_{message.ProtocolType.ToString()}_queue",
            "storages_specific_storage",
            $"verify_storage_uniqueness_{message.ProtocolType.ToString()}");

        return await EventBus.PublishRpc<VerifyStorageUniquenessEvent, VerifyStorageUniquenessRpcResponse>(message, eventBusOptions, cancellationToken);
    }

    /// <summary>
    /// This is the incoming side of content enumeration and is subscribed through a named lookup.
    /// The outgoing enumeration below is routed by protocol instead.
    /// </summary>
    public async Task SubscribeToEnumerateStorageContentRequestRpcEvent(
        Func<EnumerateStorageContentRequestEvent, CancellationToken, Task<EnumerateStorageContentRequestRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = StoragesEvents.GetOptions("EnumerateStorageContentRequestEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Account-source enumeration requests arrive here as request-reply, also through a
    /// StoragesEvents lookup.
    /// </summary>
    public async Task SubscribeToEnumerateAccountSourcesRequestRpcEvent(
        Func<EnumerateAccountSourcesRequestEvent, CancellationToken, Task<EnumerateAccountSourcesRequestRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = StoragesEvents.GetOptions("EnumerateAccountSourcesRequestEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Forwards an enumeration to the handler for the message's protocol and waits for its reply.
    /// </summary>
    public async Task<EnumerateStorageContentRpcResponse> PublishEnumerateStorageContentRpcEvent(EnumerateStorageContentEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // For protocol X: enumerate_storage_content_X_queue and enumerate_storage_content_X.
        var eventBusOptions = StoragesEvents.GetDirectEventBusOptions($"enumerate_storage_content_{message.ProtocolType.ToString()}_queue",
            "storages_specific_storage",
            $"enumerate_storage_content_{message.ProtocolType.ToString()}");
        return await EventBus.PublishRpc<EnumerateStorageContentEvent, EnumerateStorageContentRpcResponse>(message, eventBusOptions, cancellationToken);
    }

    public async Task<EnumerateAccountSourcesRpcResponse> PublishEnumerateAccountSourcesRpcEvent
        (EnumerateAccountSourcesEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // For protocol X: enumerate_account_sources_X_queue and enumerate_account_sources_X.
        var eventBusOptions = StoragesEvents.GetDirectEventBusOptions($"enumerate_account_sources_{message.ProtocolType.ToString()}_queue",
            "storages_specific_storage",
            $"enumerate_account_sources_{message.ProtocolType.ToString()}");
        return await EventBus.PublishRpc<EnumerateAccountSourcesEvent, EnumerateAccountSourcesRpcResponse>(message, eventBusOptions, cancellationToken);
    }

    /// <summary>
    /// Group subscriptions take their options from GroupsEvents rather than StoragesEvents;
    /// otherwise they follow the same guard, lookup and subscribe steps.
    /// </summary>
    public async Task SubscribeToAddGroupEvent(
       Func<AddGroupEvent, CancellationToken, Task<AddGroupRpcResponse>> callbackFunction,
       CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GroupsEvents.GetOptions("AddGroupEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToUpdateGroupEvent(
       Func<UpdateGroupEvent, CancellationToken, Task<UpdateGroupRpcResponse>> callbackFunction,
       CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GroupsEvents.GetOptions("UpdateGroupEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToDeleteGroupEvent(
       Func<DeleteGroupEvent, CancellationToken, Task<DeleteGroupRpcResponse>> callbackFunction,
       CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GroupsEvents.GetOptions("DeleteGroupEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Group database queries are request-reply, so the callback's GroupDbQueryRpcResponse is sent
    /// back as the answer.
    /// </summary>
    public async Task SubscribeToGroupDbQueryEvent(
        Func<GroupDbQueryEvent, CancellationToken, Task<GroupDbQueryRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GroupsEvents.GetOptions("GroupDbQueryEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToImportGroupEvent(
        Func<ImportGroupEvent, CancellationToken, Task<ImportGroupRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GroupsEvents.GetOptions("ImportGroupEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Account subscriptions take their options from AccountsEvents and otherwise match the storage
    /// and group ones.
    /// </summary>
    public async Task SubscribeToAddAccountEvent(
        Func<AddAccountEvent, CancellationToken, Task<AddAccountRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = AccountsEvents.GetOptions("AddAccountEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToUpdateAccountEvent(
        Func<UpdateAccountEvent, CancellationToken, Task<UpdateAccountRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = AccountsEvents.GetOptions("UpdateAccountEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToDeleteAccountEvent(
        Func<DeleteAccountEvent, CancellationToken, Task<DeleteAccountRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = AccountsEvents.GetOptions("DeleteAccountEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Account database queries are request-reply, answered by the callback's
    /// AccountDbQueryRpcResponse.
    /// </summary>
    public async Task SubscribeToAccountDbQueryEvent(
        Func<AccountDbQueryEvent, CancellationToken, Task<AccountDbQueryRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = AccountsEvents.GetOptions("AccountDbQueryEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Unlike most methods here, this one is not async, has no up-front cancellation check and
    /// gives cancellationToken no default. It returns Subscribe's Task directly, so a cancelled
    /// token is handled only by Subscribe itself. The handler returns a plain Task, so no reply is
    /// sent.
    /// </summary>
    public Task SubscribeToTestStorageFinishedEvent
        (Func<TestStorageFinishedEvent, CancellationToken, Task> testStorageFinishedEventHandler, CancellationToken cancellationToken)
    {
        var options = StoragesEvents.GetOptions("TestStorageFinishedEvent");
        return EventBus.Subscribe(options, testStorageFinishedEventHandler, cancellationToken);
    }

    public async Task PublishTestStorageEvent(TestStoragesEvent testStoragesEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The name is built once and reused. For protocol X, the routing key becomes
        // test_storages_X_queue and the event name becomes test_storages_X.
        var eventName = "test_storages_" + testStoragesEvent.ProtocolType.ToString();
        var options = StoragesEvents.GetDirectEventBusOptions(
            routingKey: $"{eventName}_queue",
            exchangeTypeName: "storages_specific_storage",
            eventName: $"{eventName}");

        // Publish, unlike PublishRpc, returns no response; the method completes when the publish
        // call does.
        await EventBus.Publish(testStoragesEvent, options, cancellationToken);
    }

    /// <summary>
    /// Account imports are request-reply and are looked up through AccountsEvents.
    /// </summary>
    public async Task SubscribeToImportAccountEvent(
       Func<ImportAccountEvent, CancellationToken, Task<ImportAccountRpcResponse>> callbackFunction,
       CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = AccountsEvents.GetOptions("ImportAccountEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// The incoming side uses an AccountsEvents lookup, while the matching outgoing publish below
    /// builds its options through StoragesEvents.
    /// </summary>
    public async Task SubscribeToEnumerateAccountAvailableStorageUnitsRequestRpcEvent(
        Func<EnumerateAccountAvailableStorageUnitsRequestEvent, CancellationToken, Task<EnumerateAccountAvailableStorageUnitsRequestRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = AccountsEvents.GetOptions("EnumerateAccountAvailableStorageUnitsRequestEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task<EnumerateAccountAvailableStorageUnitsRpcResponse> PublishEnumerateAccountAvailableStorageUnitsRpcEvent
        (EnumerateAccountAvailableStorageUnitsEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Built through StoragesEvents: the "storages_specific_storage" exchange is declared
        // non-durable by the storage routes, and AccountsEvents' durable options are refused on it.
        var eventBusOptions = StoragesEvents.GetDirectEventBusOptions($"enumerate_account_available_storage_units_{message.ProtocolType.ToString()}_queue",
           "storages_specific_storage",
           $"enumerate_account_available_storage_units_{message.ProtocolType.ToString()}");

        return await EventBus.PublishRpc<EnumerateAccountAvailableStorageUnitsEvent, EnumerateAccountAvailableStorageUnitsRpcResponse>(message, eventBusOptions, cancellationToken);
    }

    /// <summary>
    /// The callback returns a plain Task, so this is a one-way subscription made with Subscribe
    /// rather than SubscribeRpc.
    /// </summary>
    public async Task SubscribeToStartAccountAutodiscoveryEvent(
        Func<StartAccountAutodiscoveryEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = AccountsEvents.GetOptions("StartAccountAutodiscoveryEvent");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task PublishProcessAccountStorageUnitsEvent(ProcessAccountStorageUnitsEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Interpolation converts ProtocolType to text directly. For protocol X this yields
        // process_account_storage_units_X, and the routing key is that name plus _queue.
        string eventName = $"process_account_storage_units_{message.ProtocolType}";
        var options = StoragesEvents.GetDirectEventBusOptions(
            routingKey: $"{eventName}_queue",
            exchangeTypeName: "storages_specific_storage",
            eventName: eventName);

        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <summary>
    /// One-way subscription: the handler's Task carries no response back to the sender.
    /// </summary>
    public async Task SubscribeToAddStorageRequestEvent(
        Func<AddStorageRequestEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = StoragesEvents.GetOptions("AddStorageRequestEvent");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// cancellationToken has no default here, so callers must pass one.
    /// </summary>
    public async Task SubscribeToValidateStorageFinishedEvent(
        Func<ValidateStorageFinishedEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = StoragesEvents.GetOptions("ValidateStorageFinishedEvent");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// As with the previous method, the token must be supplied explicitly and the handler sends no
    /// reply.
    /// </summary>
    public async Task SubscribeToUpdateStorageRequestEvent(
       Func<UpdateStorageRequestEvent, CancellationToken, Task> callbackFunction,
       CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = StoragesEvents.GetOptions("UpdateStorageRequestEvent");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task PublishValidateStorageEvent(ValidateStorageEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // For protocol X: validate_storage_X_queue as routing key and validate_storage_X as event
        // name. The event is sent without waiting for an answer.
        var eventName = "validate_storage_" + message.ProtocolType.ToString();
        var options = StoragesEvents.GetDirectEventBusOptions(
             routingKey: $"{eventName}_queue",
             exchangeTypeName: "storages_specific_storage",
             eventName: $"{eventName}");

        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task<TestingStorageConnectionRpcResponse> PublishTestingStorageConnectionRpcEvent
        (TestingStorageConnectionEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // For protocol X: test_connection_storage_X_queue and test_connection_storage_X; the
        // caller waits for the connection test reply.
        var eventBusOptions = StoragesEvents.GetDirectEventBusOptions($"test_connection_storage_{message.ProtocolType.ToString()}_queue",
            "storages_specific_storage",
            $"test_connection_storage_{message.ProtocolType.ToString()}");
        return await EventBus.PublishRpc<TestingStorageConnectionEvent, TestingStorageConnectionRpcResponse>(message, eventBusOptions, cancellationToken);
    }

    public async Task<ValidateCredentialsRpcResponse> PublishValidateCredentialsRpcEvent(ValidateCredentialsEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The routing key and event name include _request, unlike most other prefixes. For
        // protocol X: validate_credentials_request_X_queue and validate_credentials_request_X.
        var eventBusOptions = StoragesEvents.GetDirectEventBusOptions(
            $"validate_credentials_request_{message.ProtocolType.ToString()}_queue",
            "storages_specific_storage",
            $"validate_credentials_request_{message.ProtocolType.ToString()}");
        return await EventBus.PublishRpc<ValidateCredentialsEvent, ValidateCredentialsRpcResponse>(message, eventBusOptions, cancellationToken);
    }

    public async Task<GetSingleWorkflowResponse> PublishGetSingleWorkflowRpcEvent(
        GetSingleWorkflowEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // This workflow request is looked up through ScanEvents, whereas PublishGetWorkflows uses
        // WorkflowsEvents.
        var options = ScanEvents.GetOptions("GetSingleWorkflowEvent");
        return
            await EventBus.PublishRpc<GetSingleWorkflowEvent, GetSingleWorkflowResponse>
            (message, options, cancellationToken);
    }

    public async Task<GetScheduledScanQueryEventRpcResponse> PublishScheduledScanDbQueryRpcEvent
        (ScheduledScanDbQueryEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The key word order differs from the message type name; only the literal decides the
        // route.
        var options = ScanEvents.GetOptions("GetScheduledScanQueryDbEvent");
        return
            await EventBus.PublishRpc<ScheduledScanDbQueryEvent, GetScheduledScanQueryEventRpcResponse>
            (message, options, cancellationToken);
    }

    public async Task<DeleteScheduledScanRpcResponse> PublishDeleteScheduledScanRpcEvent
        (DeleteScheduledScanEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Waits for the reply confirming the scheduled scan deletion and returns it unchanged.
        var options = ScanEvents.GetOptions("DeleteScheduledScanEvent");
        return
            await EventBus.PublishRpc<DeleteScheduledScanEvent, DeleteScheduledScanRpcResponse>
            (message, options, cancellationToken);
    }

    public async Task<RemoveScansFromSchedulerRpcResponse> PublishRemoveScansFromSchedulerRpcEvent
        (RemoveScansFromSchedulerEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The only route in this class taken from JobDispatcherEvents; the key also differs from
        // the message type name.
        var options = JobDispatcherEvents.GetOptions("RemoveScheduleJobFromScheduler");
        return
            await EventBus.PublishRpc<RemoveScansFromSchedulerEvent, RemoveScansFromSchedulerRpcResponse>
            (message, options, cancellationToken);
    }

    /// <summary>
    /// Re-encryption, promotion and rollback of accounts are one-way subscriptions on
    /// StoragesEvents routes, so their handlers return no response.
    /// </summary>
    public async Task SubscribeToReEncryptAccountsEvent(
       Func<ReEncryptAccountsEvent, CancellationToken, Task> callbackFunction,
       CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = StoragesEvents.GetOptions("ReEncryptAccountsEvent");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToPromoteAccountsEvent(
       Func<PromoteAccountsEvent, CancellationToken, Task> callbackFunction,
       CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = StoragesEvents.GetOptions("PromoteAccountsEvent");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToRollbackAccountsEvent(
       Func<RollbackAccountsEvent, CancellationToken, Task> callbackFunction,
       CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = StoragesEvents.GetOptions("RollbackAccountsEvent");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task PublishDataReEncryptionAcknowledgedEvent(DataReEncryptionAcknowledgedEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The name is fixed and has no protocol part. Every acknowledgement goes to
        // data_re_encryption_acknowledged_queue on the encryption_acknowledged exchange. This is
        // the one direct publish here not on storages_specific_storage.
        var eventName = "data_re_encryption_acknowledged";
        var options = StoragesEvents.GetDirectEventBusOptions(
            routingKey: $"{eventName}_queue",
            exchangeTypeName: "encryption_acknowledged",
            eventName: eventName);

        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <summary>
    /// ValidateStoragePartitionEvent is both subscribed here through a named lookup and published
    /// below through protocol-specific direct options, so the two calls use different routes.
    /// </summary>
    public async Task SubscribeToValidateStoragePartitionEvent(
        Func<ValidateStoragePartitionEvent, CancellationToken, Task<ValidateStoragePartitionRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = StoragesEvents.GetOptions("ValidateStoragePartitionEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task<ValidateStoragePartitionRpcResponse> PublishValidateStoragePartitionRpcEvent(ValidateStoragePartitionEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // For protocol X: validate_storage_partition_X_queue and validate_storage_partition_X.
        var eventBusOptions = StoragesEvents.GetDirectEventBusOptions($"validate_storage_partition_{message.ProtocolType.ToString()}_queue",
            "storages_specific_storage",
            $"validate_storage_partition_{message.ProtocolType.ToString()}");
        return await EventBus.PublishRpc<ValidateStoragePartitionEvent, ValidateStoragePartitionRpcResponse>(message, eventBusOptions, cancellationToken);
    }

    public async Task PublishStartAutodiscoveryJobOnDemandEvent(StartAutodiscoveryJobOnDemandEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A named lookup rather than direct options, so this event is not routed by protocol.
        var options = StoragesEvents.GetOptions("StartAutodiscoveryJobOnDemandEvent");
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task SubscribeToReconfigureTelemetryEvent(
        Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Options come from a separate helper rather than GetOptions, called with a name specific
        // to this service instead of an event key.
        var options = StoragesEvents.GetReconfigureTelemetryFanoutEventOptions("reconfigure_telemetry_storage");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task<GetTelemetryConfigRpcResponse> PublishGetTelemetryConfigRpcEvent(
        CancellationToken cancellationToken = default)
    {
        // The method builds the request itself, so callers pass only a token.
        cancellationToken.ThrowIfCancellationRequested();
        var options = StoragesEvents.GetOptions("GetTelemetryConfigEvent");
        // TenantId is set explicitly rather than left at the type's default.
        var message = new GetTelemetryConfigRpcEvent { TenantId = string.Empty };
        return await EventBus.PublishRpc<GetTelemetryConfigRpcEvent, GetTelemetryConfigRpcResponse>(
            message, options, cancellationToken);
    }

    public async Task PublishStorageUpdatedEvent(StorageUpdatedEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A one-way notification on a named StoragesEvents route; the method completes without any
        // reply.
        var options = StoragesEvents.GetOptions("StorageUpdatedEvent");
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task PublishAccountUpdatedEvent(AccountUpdatedEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Account updates are also published through StoragesEvents, not AccountsEvents, and
        // return no reply.
        var options = StoragesEvents.GetOptions("AccountUpdatedEvent");
        await EventBus.Publish(message, options, cancellationToken);
    }
}
