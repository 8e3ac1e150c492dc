/*
 * Coordinates re-encrypting stored data under a new key across named participant services as a
 * saga. A begin event records a saga row, stores a command event for each participant in the
 * events repository and then publishes those commands. Each participant replies with an
 * acknowledgement, and acknowledgements are handled one at a time. Successes are collected on the
 * saga until every name in ReEncryptionParticipants.All is present, which triggers promote events
 * and saving of the new key. A failure marks the saga failed and publishes rollbacks for the
 * failed service and for those already completed. A new DI scope per call carries the tenant
 * context taken from the event.
 */
using System.Linq;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.security;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

public sealed partial class ReEncryptionSagaOrchestrator : IDisposable
{
    public const string ReEncryptionSagaOrchestratorServiceName = "ReEncryptionSagaOrchestrator";

    private readonly IEventBusService _eventBusService;
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Created with count 1 and maximum 1, so it acts as a lock around acknowledgement handling in
    /// this instance: two acknowledgements for the same saga cannot both read the row, add their
    /// service and overwrite each other's update.
    /// </summary>
    private readonly SemaphoreSlim _semaphore;

    public ReEncryptionSagaOrchestrator(IEventBusService eventBusService, IServiceProvider serviceProvider)
    {
        _eventBusService = eventBusService;
        _serviceProvider = serviceProvider;
        _semaphore = new SemaphoreSlim(1, 1);
    }

    /// <summary>
    /// Stored pending events are resent before the subscriptions are made. Because recovery is
    /// awaited first, this instance handles no begin or acknowledgement event while recovery runs.
    /// A cancellation or exception during recovery propagates, and then no subscription is made.
    /// </summary>
    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await RecoverAndResendPendingEvents(cancellationToken);

        // Listen for begin re-encryption event
        await _eventBusService.SubscribeToBeginReEncryptionEvent(BeginReEncryptionEventHandler, cancellationToken);

        // Listen for data re-encryption acknowledged events
        await _eventBusService
            .SubscribeToDataReEncryptionAcknowledgedEvent(DataReEncryptionAcknowledgedEventHandler,
                cancellationToken);
    }

    /// <summary>
    /// Walks every tenant from the repository, configures the tenant provider for that tenant and
    /// resends with an events repository resolved after that configuration. All tenants share one
    /// scope, so the same scope's provider is reconfigured in turn for each tenant.
    /// </summary>
    private async Task RecoverAndResendPendingEvents(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var scope = _serviceProvider.CreateAsyncScope();
        var tenantRepository = scope.ServiceProvider.GetRequiredService<ITenantRepository>();
        var tenants = await tenantRepository.GetAll(cancellationToken);

        foreach (var tenant in tenants)
        {
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.ConfigureFromTenant(tenant.Id);

            var eventsRepo = scope.ServiceProvider.GetRequiredService<IEventsRepository>();
            await RecoverAndResendReEncryptionEvents(eventsRepo, cancellationToken);
        }

        // With multi-tenancy off, one more pass runs with a repository resolved from the same
        // scope after the tenant loop. If no tenants were returned, this is the only pass.
        if (!EnvironmentVariable.MultiTenantEnabled)
        {
            var eventsRepo = scope.ServiceProvider.GetRequiredService<IEventsRepository>();
            await RecoverAndResendReEncryptionEvents(eventsRepo, cancellationToken);
        }
    }

    /// <summary>
    /// Starts a saga by storing one command per participant and then publishing them, unless one is
    /// in progress. Errors are logged and swallowed, so the bus does not see a failure.
    /// </summary>
    private async Task BeginReEncryptionEventHandler(BeginReEncryptionEvent eventMessage,
        CancellationToken cancellationToken)
    {
        try
        {
            // A new async scope for each event keeps the tenant set by ConfigureFromEvent, and the
            // repositories resolved after it, confined to this event.
            await using var scope = _serviceProvider.CreateAsyncScope();
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.ConfigureFromEvent(eventMessage);

            var eventsRepo = scope.ServiceProvider.GetRequiredService<IEventsRepository>();
            var sagaRepository = scope.ServiceProvider.GetRequiredService<IReEncryptionSagaRepository>();

            // One saga at a time: a second one would re-stage the participants under its key while
            // the first one's acknowledgements store the first key.
            if (await sagaRepository.AnyReEncryptionInProgress(cancellationToken))
            {
                // The begin event is dropped, not retried, and no saga row or command is written.
                Log.Warning("Re-encryption saga {SagaId} refused: {Message}", eventMessage.SagaId,
                    jalridex.mdss.security.UiLocalizationMessage.EncryptionKeyRotationInProgress);
                return;
            }

            // The saga row the participants' acknowledgements are recorded on.
            await sagaRepository.Add(new ReEncryptionSaga
            {
                Id = eventMessage.SagaId,
                Status = ReEncryptionSagaStatus.InProgress,
                StartTime = DateTime.UtcNow
            }, cancellationToken);

            // Publish re-encryption command events to each service
            var eventsToPublish = new List<ReEncryptionCommandEvent>();
            // Each stored row reuses its command's Id, so a row and its published event can be
            // matched. Properties holds the command as JSON.
            var eventSqlToInsert = new List<MdssEvent>();

            foreach (var serviceName in ReEncryptionParticipants.All)
            {
                var commandEvent = CreateReEncryptionCommandEvent(serviceName, eventMessage.NewKey,
                    eventMessage.SagaId, eventMessage.TenantId);

                // A name in ReEncryptionParticipants.All with no case in
                // CreateReEncryptionCommandEvent yields null and gets neither a stored row nor a
                // published event.
                if (commandEvent == null)
                {
                    Log.Warning("No re-encryption command event created for service {Service}", serviceName);
                    continue;
                }

                eventsToPublish.Add(commandEvent);
                eventSqlToInsert.Add(new MdssEvent
                {
                    Id = commandEvent.Id,
                    EventName = $"{nameof(ReEncryptionCommandEvent)}",
                    Properties = JsonSerializer.Serialize(commandEvent)
                });
            }

            // All rows are written before any publish. If a publish then throws, the rows stay
            // stored and the exception ends in the catch below.
            await eventsRepo.AddRange(eventSqlToInsert, cancellationToken);

            // Publish events after successful save
            await Task.WhenAll(eventsToPublish.Select(e =>
                _eventBusService.Publish(e, cancellationToken)));
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while beginning the re-encryption saga {SagaId}",
                eventMessage.SagaId);
        }
    }

    private async Task DataReEncryptionAcknowledgedEventHandler(DataReEncryptionAcknowledgedEvent eventMessage,
        CancellationToken cancellationToken)
    {
        // The wait sits outside the try. If cancellation fires while waiting, the
        // OperationCanceledException escapes without being logged and finally does not run, which
        // matches the semaphore never having been taken.
        await _semaphore.WaitAsync(cancellationToken);

        try
        {
            await ProcessDataReEncryptionAcknowledgement(eventMessage, cancellationToken);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error occurred while handling data re-encryption acknowledgement for saga {SagaId} from service {Service}",
                eventMessage.SagaId, eventMessage.ServiceName);
        }
        finally
        {
            // Released in finally so that an exception logged above does not leave later
            // acknowledgements waiting forever.
            _semaphore.Release();
        }
    }

    private async Task ProcessDataReEncryptionAcknowledgement(DataReEncryptionAcknowledgedEvent eventMessage,
        CancellationToken cancellationToken)
    {
        // The tenant context comes from the acknowledgement, so the saga is read from that
        // tenant's store.
        await using var scope = _serviceProvider.CreateAsyncScope();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        tenantProvider.ConfigureFromEvent(eventMessage);

        var sagaRepository = scope.ServiceProvider.GetRequiredService<IReEncryptionSagaRepository>();
        var eventsRepository = scope.ServiceProvider.GetRequiredService<IEventsRepository>();

        // Get saga
        var saga = await sagaRepository.GetById(eventMessage.SagaId, cancellationToken);

        // An unknown saga id ends handling here, and the acknowledgement's stored event is not
        // deleted on this path.
        if (saga == null)
        {
            Log.Error("Re-encryption saga with id {SagaId} not found", eventMessage.SagaId);
            return;
        }

        // Check if this is a failure acknowledgment
        if (!eventMessage.IsSuccess)
        {
            await HandleFailure(eventMessage, saga, sagaRepository, eventsRepository, cancellationToken);
            return;
        }

        await HandleSuccess(eventMessage, saga, sagaRepository, eventsRepository, scope, cancellationToken);
    }

    /// <summary>
    /// Applies one successful acknowledgement, with three outcomes. If the saga has already failed,
    /// the late success is rolled back. If the service is already recorded, the duplicate is
    /// dropped. Otherwise the service is appended and, if that completes the set, the saga becomes
    /// Completed and promotion runs before the row is saved. Each outcome deletes the
    /// acknowledgement's stored event by its Id.
    /// </summary>
    private async Task HandleSuccess(
        DataReEncryptionAcknowledgedEvent eventMessage,
        ReEncryptionSaga saga,
        IReEncryptionSagaRepository sagaRepository,
        IEventsRepository eventsRepository,
        AsyncServiceScope scope,
        CancellationToken cancellationToken)
    {
        // Check if saga has failed - then rollback this service instead of marking complete
        if (saga.Status == ReEncryptionSagaStatus.Failed)
        {
            Log.Warning("Saga {SagaId} has already failed. Rolling back service {Service}", saga.Id,
                eventMessage.ServiceName);
            await PublishRollbackEvent(eventsRepository, eventMessage.ServiceName, eventMessage.TenantId,
                cancellationToken);
            await eventsRepository.Delete(eventMessage.Id, cancellationToken);
            return;
        }

        // Update saga - mark this service as completed
        var serviceAlreadyCompleted =
            saga.CompletedServices.Any(s => s.ServiceName == eventMessage.ServiceName);

        // Duplicates are detected by ServiceName, so a redelivered success from the same service
        // changes nothing on the saga and the saga is not saved again.
        if (serviceAlreadyCompleted)
        {
            Log.Warning("Re-encryption for service {Service} in saga {SagaId} already marked as complete",
                eventMessage.ServiceName,
                saga.Id);
            await eventsRepository.Delete(eventMessage.Id, cancellationToken);
            return;
        }

        // Example with participants A, B and C: after A and B are recorded, AllServicesCompleted
        // finds C missing and the saga stays InProgress. C's acknowledgement empties the missing
        // set and completes the saga.
        saga.CompletedServices.Add(new ReEncryptionSagaCompletedService
        {
            ServiceName = eventMessage.ServiceName,
            Status = ReEncryptionSagaStatus.Completed
        });

        // Check if all services completed
        if (AllServicesCompleted(saga))
        {
            // Mark saga as completed
            saga.Status = ReEncryptionSagaStatus.Completed;

            // Publish promote events to all services
            await PublishPromoteEvents(eventsRepository, eventMessage.NewKey, eventMessage.TenantId, scope,
                cancellationToken);
        }

        // Update comes after PublishPromoteEvents. If promotion or key storage throws, this call
        // never reaches Update or Delete, and the exception is logged by
        // DataReEncryptionAcknowledgedEventHandler.
        await sagaRepository.Update(saga, cancellationToken);
        // Delete this event
        await eventsRepository.Delete(eventMessage.Id, cancellationToken);
        // Runs after every recorded success, not only the one that completes the saga, and only
        // after Update and Delete have succeeded.
        await scope.ServiceProvider.GetRequiredService<ILicenseValidateJob>().StartJobOnDemand(cancellationToken);
    }

    /// <summary>
    /// Marks the saga Failed and publishes a rollback for the reporting service and for each
    /// service already recorded as completed, then saves the status and deletes the
    /// acknowledgement's stored event. A success that arrives after this is rolled back by
    /// HandleSuccess instead of being recorded.
    /// </summary>
    private async Task HandleFailure(
        DataReEncryptionAcknowledgedEvent eventMessage,
        ReEncryptionSaga saga,
        IReEncryptionSagaRepository sagaRepository,
        IEventsRepository eventsRepository,
        CancellationToken cancellationToken)
    {
        Log.Error("Re-encryption failed for service {Service} in saga {SagaId}. Error: {Error}",
            eventMessage.ServiceName, saga.Id, eventMessage.ErrorMessage);

        // Mark saga as failed
        saga.Status = ReEncryptionSagaStatus.Failed;

        // Roll back the failed service and all completed services
        await PublishRollbackEvent(eventsRepository, eventMessage.ServiceName, eventMessage.TenantId,
            cancellationToken);
        // Rollbacks run one after another. If one throws, the remaining rollbacks, the Update and
        // the Delete are all skipped.
        foreach (var completed in saga.CompletedServices)
        {
            await PublishRollbackEvent(eventsRepository, completed.ServiceName, eventMessage.TenantId,
                cancellationToken);
        }

        await sagaRepository.Update(saga, cancellationToken);
        await eventsRepository.Delete(eventMessage.Id, cancellationToken);
    }

    /// <summary>
    /// Takes the set difference against ReEncryptionParticipants.All and returns true when no
    /// participant is missing. Duplicate entries in CompletedServices and names not in All do not
    /// change the result. Comparison uses default string equality, so it is case-sensitive.
    /// </summary>
    internal static bool AllServicesCompleted(ReEncryptionSaga saga)
    {
        var completedServices = saga.CompletedServices.Select(s => s.ServiceName);
        var missingServices = ReEncryptionParticipants.All.Except(completedServices);
        return !missingServices.Any();
    }

    /// <summary>
    /// Stores and publishes a promote event for each participant that has a factory case, then
    /// writes the new key to settings. The key record is EncryptionKeySql serialized to JSON and
    /// stamped with the current UTC time. It is added when GetEncryptionKey returns null and
    /// replaces the stored key otherwise. A null serialization result throws
    /// InvalidOperationException with the message below.
    /// </summary>
    private async Task PublishPromoteEvents(IEventsRepository eventsRepository, string newKey, string tenantId,
        AsyncServiceScope scope,
        CancellationToken cancellationToken)
    {
        var promoteEvents = new List<ReEncryptionPromoteEvent>();
        var promoteEventsSql = new List<MdssEvent>();

        foreach (var serviceName in ReEncryptionParticipants.All)
        {
            var promoteEvent = CreatePromoteEvent(serviceName, tenantId);
            if (promoteEvent != null)
            {
                promoteEvents.Add(promoteEvent);
                promoteEventsSql.Add(new MdssEvent
                {
                    Id = promoteEvent.Id,
                    EventName = $"{nameof(ReEncryptionPromoteEvent)}",
                    Properties = JsonSerializer.Serialize(promoteEvent)
                });
            }
        }

        await eventsRepository.AddRange(promoteEventsSql, cancellationToken);

        // Publish events after successful save
        await Task.WhenAll(promoteEvents.Select(e =>
            _eventBusService.Publish(e, cancellationToken)));

        var settingsRepo = scope.ServiceProvider.GetRequiredService<ISettingsRepository>();
        var newKeySql = new EncryptionKeySql()
        {
            Value = newKey,
            CreatedAt = DateTime.UtcNow
        };

        var failureMessage = "Failed to serialize new key";

        if (await settingsRepo.GetEncryptionKey(cancellationToken) == null)
        {
            await settingsRepo.AddEncryptionKey(JsonParser<EncryptionKeySql>.Serialize(newKeySql) ?? throw new InvalidOperationException(failureMessage), cancellationToken);
        }
        else
        {
            await settingsRepo.UpdateEncryptionKey(JsonParser<EncryptionKeySql>.Serialize(newKeySql) ?? throw new InvalidOperationException(failureMessage), cancellationToken);
        }
    }

    /// <summary>
    /// Stores the rollback row before publishing it. For a name with no factory case nothing is
    /// stored or published. Unlike promotion, each rollback is added and published on its own.
    /// </summary>
    private async Task PublishRollbackEvent(IEventsRepository eventsRepository, string serviceName, string tenantId,
        CancellationToken cancellationToken)
    {
        var rollbackEvent = CreateRollbackEvent(serviceName, tenantId);
        if (rollbackEvent != null)
        {
            var eventSql = new MdssEvent
            {
                Id = rollbackEvent.Id,
                EventName = $"{nameof(ReEncryptionRollbackEvent)}",
                Properties = JsonSerializer.Serialize(rollbackEvent)
            };
            await eventsRepository.Add(eventSql, cancellationToken);
            await _eventBusService.Publish(rollbackEvent, cancellationToken);
        }
    }

    /// <summary>
    /// Maps a participant name to its concrete command type, each carrying the saga id, new key and
    /// tenant. Matching is exact and case-sensitive, and an unknown name returns null. Each call
    /// generates a new version 7 GUID string as the command Id.
    /// </summary>
    internal static ReEncryptionCommandEvent? CreateReEncryptionCommandEvent(
        string serviceName,
        string newKey,
        string sagaId,
        string tenantId)
    {
        var eventId = Guid.CreateVersion7().ToString();

        return serviceName switch
        {
            "Accounts" => new ReEncryptAccountsEvent
            {
                Id = eventId,
                SagaId = sagaId,
                NewKey = newKey,
                TenantId = tenantId
            },
            "ApiKeys" => new ReEncryptApiKeysEvent
            {
                Id = eventId,
                SagaId = sagaId,
                NewKey = newKey,
                TenantId = tenantId
            },
            "Smtp" => new ReEncryptSmtpEvent
            {
                Id = eventId,
                SagaId = sagaId,
                NewKey = newKey,
                TenantId = tenantId
            },
            "RabbitMQHeaders" => new ReEncryptRabbitMQHeadersEvent
            {
                Id = eventId,
                SagaId = sagaId,
                NewKey = newKey,
                TenantId = tenantId
            },
            "Sso" => new ReEncryptSsoEvent
            {
                Id = eventId,
                SagaId = sagaId,
                NewKey = newKey,
                TenantId = tenantId
            },
            "License" => new ReEncryptLicenseEvent
            {
                Id = eventId,
                SagaId = sagaId,
                NewKey = newKey,
                TenantId = tenantId
            },
            "Tokens" => new ReEncryptTokensEvent
            {
                Id = eventId,
                SagaId = sagaId,
                NewKey = newKey,
                TenantId = tenantId
            },
            "AccountWorkflowSnapshots" => new ReEncryptAccountScanWorkflowSnapshotsEvent
            {
                Id = eventId,
                SagaId = sagaId,
                NewKey = newKey,
                TenantId = tenantId
            },
            "AccountRemediations" => new ReEncryptAccountRemediationsEvent
            {
                Id = eventId,
                SagaId = sagaId,
                NewKey = newKey,
                TenantId = tenantId
            },
            "WorkflowSnapshotRemediations" => new ReEncryptScanWorkflowSnapshotRemediationsEvent
            {
                Id = eventId,
                SagaId = sagaId,
                NewKey = newKey,
                TenantId = tenantId
            },
            _ => null
        };
    }

    /// <summary>
    /// Uses the same name mapping as the command factory, but promote events carry only an id and
    /// the tenant. Unknown names return null.
    /// </summary>
    internal static ReEncryptionPromoteEvent? CreatePromoteEvent(string serviceName, string tenantId)
    {
        var eventId = Guid.CreateVersion7().ToString();

        return serviceName switch
        {
            "Accounts" => new PromoteAccountsEvent
            {
                Id = eventId,
                TenantId = tenantId
            },
            "ApiKeys" => new PromoteApiKeysEvent
            {
                Id = eventId,
                TenantId = tenantId
            },
            "Smtp" => new PromoteSmtpEvent
            {
                Id = eventId,
                TenantId = tenantId
            },
            "RabbitMQHeaders" => new PromoteRabbitMQHeadersEvent
            {
                Id = eventId,
                TenantId = tenantId
            },
            "Sso" => new PromoteSsoEvent
            {
                Id = eventId,
                TenantId = tenantId
            },
            "License" => new PromoteLicenseEvent
            {
                Id = eventId,
                TenantId = tenantId
            },
            "Tokens" => new PromoteTokensEvent
            {
                Id = eventId,
                TenantId = tenantId
            },
            "AccountWorkflowSnapshots" => new PromoteAccountScanWorkflowSnapshotsEvent
            {
                Id = eventId,
                TenantId = tenantId
            },
            "AccountRemediations" => new PromoteAccountRemediationsEvent
            {
                Id = eventId,
                TenantId = tenantId
            },
            "WorkflowSnapshotRemediations" => new PromoteScanWorkflowSnapshotRemediationsEvent
            {
                Id = eventId,
                TenantId = tenantId
            },
            _ => null
        };
    }

    /// <summary>
    /// Rollback counterpart of CreatePromoteEvent with the same names. Unknown names return null.
    /// </summary>
    internal static ReEncryptionRollbackEvent? CreateRollbackEvent(string serviceName, string tenantId)
    {
        var eventId = Guid.CreateVersion7().ToString();

        return serviceName switch
        {
            "Accounts" => new RollbackAccountsEvent
            {
                Id = eventId,
                TenantId = tenantId
            },
            "ApiKeys" => new RollbackApiKeysEvent
            {
                Id = eventId,
                TenantId = tenantId
            },
            "Smtp" => new RollbackSmtpEvent
            {
                Id = eventId,
                TenantId = tenantId
            },
            "RabbitMQHeaders" => new RollbackRabbitMQHeadersEvent
            {
                Id = eventId,
                TenantId = tenantId
            },
            "Sso" => new RollbackSsoEvent
            {
                Id = eventId,
                TenantId = tenantId
            },
            "License" => new RollbackLicenseEvent
            {
                Id = eventId,
                TenantId = tenantId
            },
            "Tokens" => new RollbackTokensEvent
            {
                Id = eventId,
                TenantId = tenantId
            },
            "AccountWorkflowSnapshots" => new RollbackAccountScanWorkflowSnapshotsEvent
            {
                Id = eventId,
                TenantId = tenantId
            },
            "AccountRemediations" => new RollbackAccountRemediationsEvent
            {
                Id = eventId,
                TenantId = tenantId
            },
            "WorkflowSnapshotRemediations" => new RollbackScanWorkflowSnapshotRemediationsEvent
            {
                Id = eventId,
                TenantId = tenantId
            },
            _ => null
        };
    }
    /// <summary>
    /// Disposes the semaphore. An acknowledgement still waiting on it or about to release it at
    /// that point gets an ObjectDisposedException from SemaphoreSlim.
    /// </summary>
    public void Dispose()
    {
        _semaphore.Dispose();
    }
}
