/*
 * Relays each storage-deleted MediatR notification to the storage event publisher, passing along
 * the storage Id and the cancellation token.
 */
namespace jalridex.mdcs.api.gateway;

using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;

internal sealed class StorageDeletedNotificationHandler : INotificationHandler<StorageDeletedNotification>
{
    private readonly IStorageEventPublisher _storageEventPublisher;

    public StorageDeletedNotificationHandler(IStorageEventPublisher storageEventPublisher)
    {
        _storageEventPublisher = storageEventPublisher ?? throw new ArgumentNullException(nameof(storageEventPublisher));
    }

    /// <inheritdoc cref="INotificationHandler{TNotification}.Handle(TNotification, CancellationToken)"/>
    public async Task Handle(StorageDeletedNotification notification, CancellationToken cancellationToken)
    {
        // Cancellation is checked before publishing, so a cancelled request publishes no event;
        // after that check, the publisher receives the token and can still observe cancellation.
        cancellationToken.ThrowIfCancellationRequested();
        await _storageEventPublisher.PublishStorageDeletedEvent(notification.StorageId, cancellationToken)
            .ConfigureAwait(false);
    }
}
