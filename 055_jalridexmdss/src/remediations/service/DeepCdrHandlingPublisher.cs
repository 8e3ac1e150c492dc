/*
 * Turns a Deep CDR handling notification into a remediation-action-start event and publishes it on
 * the event bus. PublishEvent checks for cancellation first. It then serializes the object base,
 * the scan, the storage and a small payload to JSON, using an empty string wherever the serializer
 * returns null. Finally it maps the handling type to a remediation action type and sends the
 * event.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdss.remediations.service;

internal sealed class DeepCdrHandlingPublisher : IDeepCdrHandlingPublisher
{
    public DeepCdrHandlingPublisher(
        IEventBusService eventBusService
    )
    {
        // A null bus fails here at construction, so PublishEvent uses the field without checking
        // it.
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    }


    public async Task PublishEvent(
        DeepCdrHandlingNotification    notification,
        DeepCdrOriginalObjectHandlingType handlingType,
        CancellationToken               cancellationToken = default
    )
    {
        // A call that is already cancelled returns before any serialization or publishing is done.
        cancellationToken.ThrowIfCancellationRequested();

        // The payload carries only the converted object's name and the storage id, and it becomes
        // the event's JSON data field.
        var eventData = new ObjectDeepCdrEventData(notification.CdrConvertedObjectName, notification.Storage.Id);

        var @event = new RemediationActionStartEvent(
            notification.ObjectId,
            JsonParser<FileBase>.Serialize(notification.ObjectBase)       ?? string.Empty,
            JsonParser<Scan>.Serialize(notification.Scan)                 ?? string.Empty,
            JsonParser<Storage>.Serialize(notification.Storage)           ?? string.Empty,
            GetType(handlingType),
            JsonParser<ObjectDeepCdrEventData>.Serialize(eventData)       ?? string.Empty,
            notification.StorageProtocolType
        );

        await _eventBusService.PublishRemediationActionStartEvent(@event, cancellationToken)
                              .ConfigureAwait(false);
    }


    /// <summary>
    /// Only the three listed handling types map to an action. Any other value throws
    /// ArgumentOutOfRangeException, which escapes PublishEvent before anything is published.
    /// </summary>
    private static RemediationActionType GetType(DeepCdrOriginalObjectHandlingType handlingType)
    {
        return handlingType switch {
            DeepCdrOriginalObjectHandlingType.KeepOriginalObject      => RemediationActionType.DeepCdrSaveOriginalObject,
            DeepCdrOriginalObjectHandlingType.DeleteOriginalObject    => RemediationActionType.DeepCdrDeleteOriginalObject,
            DeepCdrOriginalObjectHandlingType.MoveOriginalObjectTo => RemediationActionType.DeepCdrMoveOriginalObjectTo,
            _                                                      => throw new ArgumentOutOfRangeException(nameof(handlingType))
        };
    }


    private readonly IEventBusService _eventBusService;
}
