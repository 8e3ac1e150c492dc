/*
 * Declares the event bus operations the storages code relies on: a generic publish, two
 * request/response publishes, and subscriptions that each register one callback for one event
 * type. Every subscription callback receives the typed event and a cancellation token; callbacks
 * returning a typed response object hand a value back to the bus, while those returning a bare
 * Task return nothing.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages;

public interface IEventBusService
{
    /// <summary>
    /// The constraint admits only EventBusInternalMessage and its subtypes.
    /// </summary>
    Task Publish<T>(T message, CancellationToken cancellationToken = default)
        where T : EventBusInternalMessage;

    Task SubscribeToCreateStorageRpcEvent(
        Func<CreateStorageEvent, CancellationToken, Task<CreateStorageRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default);

    Task SubscribeToEditStorageRpcEvent(
        Func<EditStorageEvent, CancellationToken, Task<EditStorageRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default);

    Task SubscribeToEnumerateStorageContentRpcEvent(
        Func<EnumerateStorageContentEvent, CancellationToken, Task<EnumerateStorageContentRpcResponse>>
            callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToEnumerateAccountSourcesRpcEvent(
        Func<EnumerateAccountSourcesEvent, CancellationToken, Task<EnumerateAccountSourcesRpcResponse>>
            callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToVerifyStorageUniquenessEvent(
        Func<VerifyStorageUniquenessEvent, CancellationToken, Task<VerifyStorageUniquenessRpcResponse>>
            callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToEnumerateAccountAvailableStorageUnitsRpcEvent(
        Func<EnumerateAccountAvailableStorageUnitsEvent, CancellationToken,
            Task<EnumerateAccountAvailableStorageUnitsRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default);

    Task SubscribeToValidateCredentialsRpcEvent(
        Func<ValidateCredentialsEvent, CancellationToken, Task<ValidateCredentialsRpcResponse>>
            callbackFunction,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The callback returns a bare Task, so no response object flows back, unlike the RPC-style
    /// subscriptions.
    /// </summary>
    Task SubscribeToProcessAccountStorageUnitsEvent(
        Func<ProcessAccountStorageUnitsEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// This token has no default value, unlike every other method here, so callers must always pass
    /// one.
    /// </summary>
    Task SubscribeToTestStoragesEvent(Func<TestStoragesSpecificEvent, CancellationToken, Task> testStoragesEventHandler,
        CancellationToken cancellationToken);

    Task SubscribeToValidateStoragePartitionRpcEvent(
        Func<ValidateStoragePartitionEvent, CancellationToken, Task<ValidateStoragePartitionRpcResponse>>
            callbackFunction,
        CancellationToken cancellationToken = default);

    Task SubscribeToReconfigureTelemetryEvent(
        Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes no payload; its signature matches IGetTelemetryEventBusService's method, but this
    /// interface does not inherit that one, so the two remain separate contracts.
    /// </summary>
    Task<GetTelemetryConfigRpcResponse> PublishGetTelemetryConfigRpcEvent(CancellationToken cancellationToken = default);
    
    Task SubscribeToValidateStorageEvent(Func<ValidateStorageEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToTestingStorageConnectionRpcEvent(Func<TestingStorageConnectionEvent, CancellationToken, Task<TestingStorageConnectionRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike Publish&lt;T&gt;, this awaits a typed reply to the given request.
    /// </summary>
    Task<GetSingleWorkflowResponse> PublishGetSingleWorkflowRpcEvent(GetSingleWorkflowEvent message,
        CancellationToken cancellationToken = default);
}
