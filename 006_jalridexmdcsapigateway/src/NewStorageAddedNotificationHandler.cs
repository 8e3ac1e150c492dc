/*
 * Handles NewStorageAddedNotification by passing its StorageId to
 * IStorageEventPublisher.PublishStorageAddedEvent after a cancellation check. The id is forwarded
 * as given, the handler does nothing else, and any exception from the publisher propagates out of
 * Handle.
 */
using JetBrains.Annotations;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    [UsedImplicitly]
    internal sealed class NewStorageAddedNotificationHandler : INotificationHandler<NewStorageAddedNotification>
    {
        private readonly IStorageEventPublisher _storageEventPublisher;

        public NewStorageAddedNotificationHandler(IStorageEventPublisher storageEventPublisher) =>
            _storageEventPublisher = storageEventPublisher ?? throw new ArgumentNullException(nameof(storageEventPublisher));

        public async Task Handle(NewStorageAddedNotification notification, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await _storageEventPublisher.PublishStorageAddedEvent(notification.StorageId, cancellationToken).ConfigureAwait(false);
        }
    }
}
