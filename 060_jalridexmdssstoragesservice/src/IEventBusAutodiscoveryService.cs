/*
 * Contract for autodiscovery messaging. Subscribe methods register callbacks that run when an
 * event arrives, and Publish methods send events. Publish methods that return an Rpc or response
 * type wait for a reply. Instances are IAsyncDisposable, so the owner must dispose them when done.
 */
using jalridex.mdss.eventbus.common;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.storages.service;

internal interface IEventBusAutodiscoveryService : IAsyncDisposable
{
    Task SubscribeToEnumerateAccountAvailableStorageUnitsRequestRpcEvent(Func<EnumerateAccountAvailableStorageUnitsRequestEvent, CancellationToken, Task<EnumerateAccountAvailableStorageUnitsRequestRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    Task<EnumerateAccountAvailableStorageUnitsRpcResponse> PublishEnumerateAccountAvailableStorageUnitsRpcEvent(EnumerateAccountAvailableStorageUnitsEvent message, CancellationToken cancellationToken = default);

    Task SubscribeToStartAccountAutodiscoveryEvent(Func<StartAccountAutodiscoveryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task PublishProcessAccountStorageUnitsEvent(ProcessAccountStorageUnitsEvent message, CancellationToken cancellationToken = default);

    /// <summary>
    /// The callback gets each AddStorageRequestEvent; an implementation may do its own work before
    /// calling it.
    /// </summary>
    Task SubscribeToAddStorageRequestEvent(Func<AddStorageRequestEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    /// <summary>
    /// This method and the update subscription below have no default token, so callers must pass a
    /// CancellationToken.
    /// </summary>
    Task SubscribeToValidateStorageFinishedEvent(Func<ValidateStorageFinishedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken);

    Task SubscribeToUpdateStorageRequestEvent(Func<UpdateStorageRequestEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken);

    Task PublishValidateStorageEvent(ValidateStorageEvent message, CancellationToken cancellationToken = default);

    Task<TestingStorageConnectionRpcResponse> PublishTestingStorageConnectionRpcEvent(TestingStorageConnectionEvent message, CancellationToken cancellationToken = default);

    Task<ValidateCredentialsRpcResponse> PublishValidateCredentialsRpcEvent(ValidateCredentialsEvent message, CancellationToken cancellationToken = default);

    Task<GetSingleWorkflowResponse> PublishGetSingleWorkflowRpcEvent(GetSingleWorkflowEvent message, CancellationToken cancellationToken = default);
}
