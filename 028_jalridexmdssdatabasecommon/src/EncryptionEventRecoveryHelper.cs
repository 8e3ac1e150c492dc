/*
 * Stores and replays data re-encryption acknowledgment events. SendDataReEncryptionAcknowledgment
 * replaces a stored event with a new record named after the acknowledgment type, then publishes
 * it. The recovery methods later read stored events by that same type name, deserialize their
 * Properties JSON and publish them again. Recovery walks every tenant from the tenant repository
 * in one service scope, and runs once more without switching tenant when multi-tenancy is off.
 * Failures while handling events are logged through Serilog and not rethrown.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.database.common;

public static class EncryptionEventRecoveryHelper
{
    /// <summary>
    /// Recovers and resends pending data re-encryption acknowledgment events for services.
    /// These are service-level operations that run for all tenants.
    /// </summary>
    public static async Task RecoverAndResendPendingDataReEncryptionAcknowledgedEvents<TEvent>(
        IServiceScopeFactory serviceScopeFactory,
        PublishEvent<TEvent> publishEventFunc,
        Func<TEvent, bool> serviceNameFilter,
        string serviceIdentifier,
        CancellationToken cancellationToken = default) where TEvent : EventBusInternalMessage
    {
        // This check and any error from loading tenants reach the caller. Failures while reading
        // or publishing events are logged inside RecoverAndResendPendingEvents.
        cancellationToken.ThrowIfCancellationRequested();

        // Recover for each multi-tenant tenant's Events
        using var scope = serviceScopeFactory.CreateScope();
        ITenantRepository tenantRepository = scope.ServiceProvider.GetRequiredService<ITenantRepository>();
        IEnumerable<Tenant?> tenants = await tenantRepository.GetAll(cancellationToken);
        foreach (var tenant in tenants)
        {
            // The scoped tenant provider is set to each tenant in turn before the events
            // repository is resolved from the same scope. The null-forgiving operator assumes
            // GetAll yields no null tenant.
            scope.ServiceProvider.GetRequiredService<ITenantProvider>().ConfigureFromTenant(tenant!.Id);
            IEventsRepository tenantEventsRepository = scope.ServiceProvider.GetRequiredService<IEventsRepository>();
            await RecoverAndResendPendingEvents<MdssEvent, TEvent>(
                typeof(TEvent).Name,
                async (eventName, ct) => await tenantEventsRepository.GetByEventName(eventName, ct),
                eventSql => eventSql.Properties,
                publishEventFunc,
                serviceNameFilter,
                serviceIdentifier,
                cancellationToken);
        }

        // This extra pass runs only when multi-tenancy is off, after the per-tenant passes, and
        // reads events through a repository resolved from the same scope.
        if (!EnvironmentVariable.MultiTenantEnabled)
        {
            IEventsRepository eventsRepository = scope.ServiceProvider.GetRequiredService<IEventsRepository>();
            await RecoverAndResendPendingEvents<MdssEvent, TEvent>(
                typeof(TEvent).Name,
                async (eventName, ct) => await eventsRepository.GetByEventName(eventName, ct),
                eventSql => eventSql.Properties,
                publishEventFunc,
                serviceNameFilter,
                serviceIdentifier,
                cancellationToken);
        }
    }

    public static async Task SendDataReEncryptionAcknowledgment<TAcknowledgmentEvent>(
        IServiceScope scope,
        SendDataReEncryptionAcknowledgmentOptions options,
        Func<TAcknowledgmentEvent> createAcknowledgmentEvent,
        PublishEvent<TAcknowledgmentEvent> publishEventFunc,
        CancellationToken cancellationToken = default)
        where TAcknowledgmentEvent : EventBusInternalMessage
    {
        // Only this check reaches the caller. Everything inside the try below, including later
        // cancellation, is caught and logged.
        cancellationToken.ThrowIfCancellationRequested();

        IEventsRepository eventsRepository = scope.ServiceProvider.GetRequiredService<IEventsRepository>();

        try
        {
            TAcknowledgmentEvent acknowledgmentEvent = createAcknowledgmentEvent();
            // Reusing options.EventId keys the new record like the stored event it replaces.
            // Storing the type name as EventName is what lets the recovery methods find it by
            // name.
            MdssEvent eventSql = new MdssEvent
            {
                Id = options.EventId,
                EventName = typeof(TAcknowledgmentEvent).Name,
                Properties = JsonSerializer.Serialize(acknowledgmentEvent),
                TenantId = options.TenantId
            };

            // First delete the original event, than add the new event with the same key, and then publish
            // Both run in one transaction, so a failed Add rolls the delete back and the original
            // event stays stored.
            var dbContext = scope.ServiceProvider.GetRequiredService<CommonDbContext>();
            // EF Core requires a user-started transaction to run inside the execution strategy, so
            // that a retrying strategy can replay the whole delete-and-add unit.
            await dbContext.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
            {
                await using var transaction = await dbContext.Database.BeginTransactionAsync(cancellationToken);
                await eventsRepository.Delete(options.EventId, cancellationToken);
                await eventsRepository.Add(eventSql, cancellationToken);
                await transaction.CommitAsync(cancellationToken);
            });
            // Publishing only after the commit means a failed publish leaves the acknowledgment
            // stored, where recovery can find it and send it again.
            await publishEventFunc(acknowledgmentEvent, cancellationToken);

            Log.Information(
                "Sent {ServiceName} re-encryption acknowledgment for saga {SagaId} with success={IsSuccess}",
                options.ServiceName, options.SagaId, options.IsSuccess);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to send {ServiceName} acknowledgment for saga {SagaId}",
                options.ServiceName, options.SagaId);
        }
    }

    /// <summary>
    /// Generic method to recover and resend pending events with custom deserialization logic.
    /// </summary>
    public static async Task RecoverAndResendPendingEvents<TEventData, TEvent>(
        string eventName,
        GetEventsByName<TEventData> getEventsFunction,
        Func<TEventData, string> extractPropertiesFunction,
        PublishEvent<TEvent> publishFunction,
        Func<TEvent, bool>? filterFunction = null,
        string? loggingContext = null,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var context = loggingContext ?? eventName;

        try
        {
            // The fetch runs inside this try, so a failing query logs one error and no events are
            // resent.
            foreach (var eventData in await getEventsFunction(eventName, cancellationToken))
            {
                // ProcessEventAsync catches its own errors, so one bad event does not stop the
                // rest of the list.
                await ProcessEventAsync(eventName, eventData, extractPropertiesFunction, publishFunction,
                    filterFunction, context, cancellationToken);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to recover pending {EventName} events for {LoggingContext}",
                eventName, context);
        }
    }

    private static async Task ProcessEventAsync<TEventData, TEvent>(
        string eventName,
        TEventData eventData,
        Func<TEventData, string> extractPropertiesFunction,
        PublishEvent<TEvent> publishFunction,
        Func<TEvent, bool>? filterFunction,
        string context,
        CancellationToken cancellationToken)
    {
        try
        {
            var eventProperties = extractPropertiesFunction(eventData);
            var publishedEvent = JsonParser<TEvent>.Deserialize(eventProperties);

            // A null result is logged as a warning and the event is skipped without publishing.
            if (publishedEvent == null)
            {
                Log.Warning("Failed to deserialize {EventName} event data for {LoggingContext}",
                    eventName, context);
                return;
            }

            // Apply custom filter if provided
            if (filterFunction != null && !filterFunction(publishedEvent))
            {
                // An event the filter rejects returns here with no log entry. With no filter,
                // every deserialized event is published.
                return;
            }

            await publishFunction(publishedEvent, cancellationToken);

            Log.Information("Recovered and resent pending {EventName} event for {LoggingContext}",
                eventName, context);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to resend pending {EventName} event for {LoggingContext}",
                eventName, context);
        }
    }
}
