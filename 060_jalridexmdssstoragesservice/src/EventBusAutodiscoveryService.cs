/*
 * Adapts the event bus to storage autodiscovery. Most members pass subscriptions and publications
 * straight to the injected service provider. The add-storage and update-storage subscriptions are
 * different: they wrap the caller's callback first. Each wrapper saves the discovered storage
 * through a MediatR command before it runs the callback, so the callback runs only after the save
 * succeeds. When an add fails, an error response tagged with the request's correlation id is
 * published back to the bus. When an update fails with a storage query error, that storage's cache
 * entry is removed and the error is logged. Disposing the service disposes the service provider.
 */
using MediatR;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.storages;
using jalridex.optel;
using System;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.logging.client;

namespace jalridex.mdss.storages.service;

    internal class EventBusAutodiscoveryService : IEventBusAutodiscoveryService
    {
        private readonly ILogger<EventBusAutodiscoveryService> _logger;
        private readonly IMediator _mediator;
        private readonly IServiceProviderBase _serviceProvider;
        /// <summary>
        /// Storage cache that only the update wrapper uses, to drop an entry after a storage query
        /// fails.
        /// </summary>
        private readonly ICachedProvider<NewStorage> _storageProvider;

        public EventBusAutodiscoveryService(ILogger<EventBusAutodiscoveryService> logger, IMediator mediator, IServiceProviderBase serviceProvider, ICachedProviderFactory cachedProviderFactory)
        {
            _logger = logger;
            _mediator = mediator;
            _serviceProvider = serviceProvider;
            // The cached provider is built once for each service instance and then reused by every
            // update event it handles.
            _storageProvider = cachedProviderFactory.CreateStorageCachedProvider();
        }

        public async Task SubscribeToEnumerateAccountAvailableStorageUnitsRequestRpcEvent(Func<EnumerateAccountAvailableStorageUnitsRequestEvent, CancellationToken, Task<EnumerateAccountAvailableStorageUnitsRequestRpcResponse>> callbackFunction, CancellationToken cancellationToken = default) => await _serviceProvider.SubscribeToEnumerateAccountAvailableStorageUnitsRequestRpcEvent(callbackFunction, cancellationToken);

        public async Task<EnumerateAccountAvailableStorageUnitsRpcResponse> PublishEnumerateAccountAvailableStorageUnitsRpcEvent(EnumerateAccountAvailableStorageUnitsEvent message, CancellationToken cancellationToken = default) => await _serviceProvider.PublishEnumerateAccountAvailableStorageUnitsRpcEvent(message, cancellationToken);

        public async Task SubscribeToStartAccountAutodiscoveryEvent(Func<StartAccountAutodiscoveryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default) => await _serviceProvider.SubscribeToStartAccountAutodiscoveryEvent(callbackFunction, cancellationToken);

        public async Task PublishProcessAccountStorageUnitsEvent(ProcessAccountStorageUnitsEvent message, CancellationToken cancellationToken = default) => await _serviceProvider.PublishProcessAccountStorageUnitsEvent(message, cancellationToken);

        /// <summary>
        /// The underlying subscription gets the wrapper, not the caller's function, so every
        /// AddStorageRequestEvent is saved first and answered with an error response if it fails.
        /// </summary>
        public async Task SubscribeToAddStorageRequestEvent(Func<AddStorageRequestEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default) => await _serviceProvider.SubscribeToAddStorageRequestEvent(SubscribeAddStorageRequestEventInternal(callbackFunction, cancellationToken), cancellationToken);

        /// <summary>
        /// Extends the functionality by logging and sending an error response
        /// when the handling fails.
        /// </summary>
        private Func<AddStorageRequestEvent, CancellationToken, Task> SubscribeAddStorageRequestEventInternal(Func<AddStorageRequestEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            // Inside the lambda, cancellationToken is the token delivered with each event; it
            // hides the token given at subscription time.
            return async (request, cancellationToken) =>
            {
                string messageHint = "Handling AddStorageRequestEvent when saving storage as Autodiscovered.";
                
                try
                {
                    // The storage is built from the request's account id and storage, with the
                    // warning severity and this logger passed along. If the command throws, the
                    // callback below is skipped.
                    await _mediator.Send(new AddAutodiscoveredStorageCommand(NewStorage.FromStorage(request.AccountId, request.Storage), request.GroupId, _logger, jalridex.mdss.core.infrastructure.SeverityType.Warning, cancellationToken));
                    // Exceptions from the callback are caught below as well, so a failing callback
                    // also produces an error response.
                    await callbackFunction(request, cancellationToken);
                }
                catch (Exception e)
                {
                    // The original exception is logged before the response is built, so it is
                    // recorded even if publishing fails later.
                    _logger.LogError(request.CorrelationId, e.CreateWhatTypeMessage($"{messageHint} Correlation id = {request.CorrelationId}."));

                    var response = new AddStorageResponseEvent();
                    var sb = new StringBuilder();

                    response.IsSuccessful = false;

                    // The response is chosen by exception type. DuplicatedResourceException gives
                    // 409 Conflict with code DuplicatedResource. UnknownSqlException gives 500 and
                    // the only true ShouldDisplayBeforePolicyCode. Anything else gives a generic
                    // 500. For example, a duplicate yields IsSuccessful false, Title "Parent
                    // account or group." and one error text.
                    switch (e)
                    {
                        case DuplicatedResourceException de:
                            response.Title = "Parent account or group.";
                            response.ShouldDisplayBeforePolicyCode = false;
                            response.Code = MdssErrorCode.DuplicatedResource;
                            response.HttpStatusCode = System.Net.HttpStatusCode.Conflict;

                            sb.Append("The parent account or group of the storage to be autodiscovered already exists.");

                            break;
                        case UnknownSqlException _:
                            response.Title = "Cannot add storage.";
                            response.ShouldDisplayBeforePolicyCode = true;
                            response.Code = MdssErrorCode.InternalServerError;
                            response.HttpStatusCode = System.Net.HttpStatusCode.InternalServerError;
                            
                            sb.Append("Unknown error happened.");

                            break;
                        default:
                            response.Title = "Internal server error.";
                            response.ShouldDisplayBeforePolicyCode = false;
                            response.Code = MdssErrorCode.InternalServerError;
                            response.HttpStatusCode = System.Net.HttpStatusCode.InternalServerError;
                            
                            sb.Append("Unknown server error.");

                            break;
                    }

                    // Each failure adds exactly one error text to the response, taken from the
                    // case chosen above.
                    response.Errors.Add(sb.ToString());

                    // Publishing is guarded separately, so a bus failure here is logged and does
                    // not escape the event handler.
                    try
                    {                        
                        // The correlation id lets the requester match this error response to its
                        // original AddStorageRequestEvent.
                        await _serviceProvider.PublishWithCorrelationMatch(response, request.CorrelationId, cancellationToken);

                        // The warning is logged only once the response has been published.
                        _logger.LogWarning(request.CorrelationId, response.Errors);
                    }
                    catch (Exception e2)
                    {
                        // A failed publish is logged with the same hint as the original error; the
                        // response is not sent again.
                        _logger.LogError(request.CorrelationId, e2.CreateWhatTypeMessage($"{messageHint} Correlation id = {request.CorrelationId}."));
                    }
                }
            };
        }

        public async Task SubscribeToValidateStorageFinishedEvent(Func<ValidateStorageFinishedEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken) =>
            await _serviceProvider.SubscribeToValidateStorageFinishedEvent(callbackFunction, cancellationToken);

        /// <summary>
        /// Same wrapping as the add subscription, but failures are only logged; no response is
        /// published back.
        /// </summary>
        public async Task SubscribeToUpdateStorageRequestEvent(Func<UpdateStorageRequestEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken) => await _serviceProvider.SubscribeToUpdateStorageRequestEvent(SubscribeUpdateStorageRequestEventInternal(callbackFunction, cancellationToken), cancellationToken);

        private Func<UpdateStorageRequestEvent, CancellationToken, Task> SubscribeUpdateStorageRequestEventInternal(Func<UpdateStorageRequestEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            return async (request, cancellationToken) =>
            {
                string messageHint = "Handling UpdateStorageRequestEvent when saving storage as Autodiscovered.";

                try
                {
                    // Unlike the add command, this command gets no logger or severity; any failure
                    // is handled by the catch blocks below.
                    await _mediator.Send(new UpdateAutodiscoveredStorageCommand(NewStorage.FromStorage(request.AccountId, request.Storage), request.GroupId, cancellationToken));

                    await callbackFunction(request, cancellationToken);
                }
                catch (StorageQueryException sqE)
                {
                    // The cache entry is removed before logging, so a later read goes back to the
                    // database. CancellationToken.None keeps the removal from being cancelled by
                    // the event's token.
                    await _storageProvider.InvalidateEntry(request.Storage.Id, CancellationToken.None);

                    // A NotFound query result is logged as a warning; every other query failure is
                    // logged as an error.
                    if (sqE.Type == StorageQueryType.NotFound)
                    {
                        _logger.LogWarning(request.CorrelationId, sqE.CreateWhatTypeMessage($"{messageHint} Correlation id = {request.CorrelationId}."));
                    }
                    else
                    {
                        _logger.LogError(request.CorrelationId, sqE.CreateWhatTypeMessage($"{messageHint} Correlation id = {request.CorrelationId}."));
                    }
                }
                catch (Exception e)
                {
                    // Any other exception is only logged: the cache entry stays in place and the
                    // requester gets no reply.
                    _logger.LogError(request.CorrelationId, e.CreateWhatTypeMessage($"{messageHint} Correlation id = {request.CorrelationId}."));
                }
            };
        }

        public async Task PublishValidateStorageEvent(ValidateStorageEvent message, CancellationToken cancellationToken = default) => await _serviceProvider.PublishValidateStorageEvent(message, cancellationToken);

        public async Task<TestingStorageConnectionRpcResponse> PublishTestingStorageConnectionRpcEvent(TestingStorageConnectionEvent message, CancellationToken cancellationToken = default) => await _serviceProvider.PublishTestingStorageConnectionRpcEvent(message, cancellationToken);

        public async Task<ValidateCredentialsRpcResponse> PublishValidateCredentialsRpcEvent(ValidateCredentialsEvent message, CancellationToken cancellationToken = default) => await _serviceProvider.PublishValidateCredentialsRpcEvent(message, cancellationToken);

        public async Task<GetSingleWorkflowResponse> PublishGetSingleWorkflowRpcEvent(GetSingleWorkflowEvent message, CancellationToken cancellationToken = default) => await _serviceProvider.PublishGetSingleWorkflowRpcEvent(message, cancellationToken);

        /// <summary>
        /// Disposal is passed on to the injected service provider.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await _serviceProvider.DisposeAsync();
        }
    }
