using System.Text.Json;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

public sealed partial class ReEncryptionSagaOrchestrator
{
    /// <summary>
    /// The events are stored as jsonb, which reorders keys, so the type discriminator may come late.
    /// </summary>
    private static readonly JsonSerializerOptions StoredEventOptions = new() { AllowOutOfOrderMetadataProperties = true };

    /// <summary>
    /// Republishes the saga events that were stored but not yet acknowledged (an acknowledgement deletes
    /// its event), as they were stored.
    /// </summary>
    private async Task RecoverAndResendReEncryptionEvents(IEventsRepository eventsRepository, CancellationToken cancellationToken)
    {
        foreach (var storedEvent in await eventsRepository.GetAll(cancellationToken))
        {
            EventBusInternalMessage? message = storedEvent.EventName switch
            {
                nameof(ReEncryptionCommandEvent) => JsonSerializer.Deserialize<ReEncryptionCommandEvent>(storedEvent.Properties, StoredEventOptions),
                nameof(ReEncryptionPromoteEvent) => JsonSerializer.Deserialize<ReEncryptionPromoteEvent>(storedEvent.Properties, StoredEventOptions),
                nameof(ReEncryptionRollbackEvent) => JsonSerializer.Deserialize<ReEncryptionRollbackEvent>(storedEvent.Properties, StoredEventOptions),
                _ => null
            };
            if (message == null)
            {
                continue;
            }

            Log.Information("Resending stored re-encryption event {EventName} {EventId}", storedEvent.EventName, storedEvent.Id);
            await _eventBusService.Publish(message, cancellationToken);
        }
    }
}
