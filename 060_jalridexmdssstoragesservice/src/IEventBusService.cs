/*
 * Declares the message-bus contract the storage service uses both to answer requests and to send
 * its own. Subscribe methods register a callback that takes the incoming event and a
 * CancellationToken. Most callbacks return a typed RpcResponse, which makes them request-reply
 * handlers. The test-finished, re-encryption, promotion, rollback and telemetry callbacks return a
 * bare Task and yield no reply value. Publish methods either await a typed response or return a
 * bare Task. Through IAsyncDisposable an implementation is released with DisposeAsync, so hold it
 * in an await using.
 */
using Microsoft.Extensions.Hosting;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

/// <summary>
/// Also inherits IEventBusAutodiscoveryService, so an implementation must provide those members
/// too, and code holding an IEventBusService can use both sets.
/// </summary>
internal interface IEventBusService : IEventBusAutodiscoveryService, IAsyncDisposable
{
    /// <summary>
    /// Storage add, update, delete and import each pair one event type with its own response type,
    /// so a callback for AddStorageEvent must produce an AddStorageRpcResponse.
    /// </summary>
    Task SubscribeToAddStorageEvent(Func<AddStorageEvent, CancellationToken, Task<AddStorageRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToUpdateStorageEvent(Func<UpdateStorageEvent, CancellationToken, Task<UpdateStorageRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToDeleteStorageEvent(Func<DeleteStorageEvent, CancellationToken, Task<DeleteStorageRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToImportStorageEvent(Func<ImportStorageEvent, CancellationToken, Task<ImportStorageRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// Enumeration works in both directions: these subscriptions take the ...RequestEvent types,
    /// while the matching Publish methods below send EnumerateStorageContentEvent and
    /// EnumerateAccountSourcesEvent.
    /// </summary>
    Task SubscribeToEnumerateStorageContentRequestRpcEvent(Func<EnumerateStorageContentRequestEvent, CancellationToken, Task<EnumerateStorageContentRequestRpcResponse>> callbackFunction, CancellationToken cancellationToken = default); 
    Task SubscribeToEnumerateAccountSourcesRequestRpcEvent(Func<EnumerateAccountSourcesRequestEvent, CancellationToken, Task<EnumerateAccountSourcesRequestRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToStorageDbQueryEvent(Func<StorageDbQueryEvent, CancellationToken, Task<StorageDbQueryRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// Outgoing requests: each returns a Task of the reply type, so callers await the other side's
    /// answer before continuing.
    /// </summary>
    Task<GetMultipleWorkflowsResponse> PublishGetWorkflows(GetMultipleWorkflowsEvent message, CancellationToken cancellationToken = default);
    Task<CreateStorageRpcResponse> PublishCreateStorageRpcEvent(CreateStorageEvent message, CancellationToken cancellationToken = default);
    Task<EditStorageRpcResponse> PublishEditStorageRpcEvent(EditStorageEvent message, CancellationToken cancellationToken = default);
    Task<VerifyStorageUniquenessRpcResponse> PublishVerifyStorageUniquenessRpcEvent(VerifyStorageUniquenessEvent message, CancellationToken cancellationToken = default);
    Task<EnumerateStorageContentRpcResponse> PublishEnumerateStorageContentRpcEvent(EnumerateStorageContentEvent message, CancellationToken cancellationToken = default);
    Task<EnumerateAccountSourcesRpcResponse> PublishEnumerateAccountSourcesRpcEvent(EnumerateAccountSourcesEvent message, CancellationToken cancellationToken = default);

    /// <summary>
    /// Groups and accounts follow the same add, update, delete, import and database-query set as
    /// storages, each with its own event and response types.
    /// </summary>
    Task SubscribeToAddGroupEvent(Func<AddGroupEvent, CancellationToken, Task<AddGroupRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToUpdateGroupEvent(Func<UpdateGroupEvent, CancellationToken, Task<UpdateGroupRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToDeleteGroupEvent(Func<DeleteGroupEvent, CancellationToken, Task<DeleteGroupRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToImportGroupEvent(Func<ImportGroupEvent, CancellationToken, Task<ImportGroupRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToGroupDbQueryEvent(Func<GroupDbQueryEvent, CancellationToken, Task<GroupDbQueryRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToAddAccountEvent(Func<AddAccountEvent, CancellationToken, Task<AddAccountRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToUpdateAccountEvent(Func<UpdateAccountEvent, CancellationToken, Task<UpdateAccountRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToDeleteAccountEvent(Func<DeleteAccountEvent, CancellationToken, Task<DeleteAccountRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToImportAccountEvent(Func<ImportAccountEvent, CancellationToken, Task<ImportAccountRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToAccountDbQueryEvent(Func<AccountDbQueryEvent, CancellationToken, Task<AccountDbQueryRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike every other member, this method and PublishTestStorageEvent give the token no
    /// default, so every caller must pass one explicitly.
    /// </summary>
    Task SubscribeToTestStorageFinishedEvent(Func<TestStorageFinishedEvent, CancellationToken, Task> testStorageFinishedEventHandler, CancellationToken cancellationToken);
    Task PublishTestStorageEvent(TestStoragesEvent testStoragesEvent, CancellationToken cancellationToken);
    Task<GetScheduledScanQueryEventRpcResponse> PublishScheduledScanDbQueryRpcEvent(ScheduledScanDbQueryEvent message, CancellationToken cancellationToken = default);
    Task<DeleteScheduledScanRpcResponse> PublishDeleteScheduledScanRpcEvent(DeleteScheduledScanEvent message, CancellationToken cancellationToken = default);
    Task<RemoveScansFromSchedulerRpcResponse> PublishRemoveScansFromSchedulerRpcEvent(RemoveScansFromSchedulerEvent message, CancellationToken cancellationToken = default);
    /// <summary>
    /// Re-encryption, promotion and rollback callbacks return a bare Task, so they produce no reply
    /// for the sender. PublishDataReEncryptionAcknowledgedEvent is the only outgoing message in
    /// this group.
    /// </summary>
    Task SubscribeToReEncryptAccountsEvent(Func<ReEncryptAccountsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToPromoteAccountsEvent(Func<PromoteAccountsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToRollbackAccountsEvent(Func<RollbackAccountsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task PublishDataReEncryptionAcknowledgedEvent(DataReEncryptionAcknowledgedEvent message, CancellationToken cancellationToken = default);
    /// <summary>
    /// Partition validation appears twice with identical event and response types: the service can
    /// both handle a ValidateStoragePartitionEvent and send one, so both signatures must stay
    /// type-compatible.
    /// </summary>
    Task SubscribeToValidateStoragePartitionEvent(Func<ValidateStoragePartitionEvent, CancellationToken, Task<ValidateStoragePartitionRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task<ValidateStoragePartitionRpcResponse> PublishValidateStoragePartitionRpcEvent(ValidateStoragePartitionEvent message, CancellationToken cancellationToken = default);
    Task PublishStartAutodiscoveryJobOnDemandEvent(StartAutodiscoveryJobOnDemandEvent message, CancellationToken cancellationToken = default);
    Task SubscribeToReconfigureTelemetryEvent(Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// The only Publish method without a message argument; the request carries just the token.
    /// </summary>
    Task<GetTelemetryConfigRpcResponse> PublishGetTelemetryConfigRpcEvent(CancellationToken cancellationToken = default);
    /// <summary>
    /// Change notifications for storages and accounts return a bare Task, so callers wait for no
    /// reply value.
    /// </summary>
    Task PublishStorageUpdatedEvent(StorageUpdatedEvent message, CancellationToken cancellationToken = default);
    Task PublishAccountUpdatedEvent(AccountUpdatedEvent message, CancellationToken cancellationToken = default);
}
