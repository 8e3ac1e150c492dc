/*
 * Relays an internal MediatR notification that a core pool changed to the pool event publisher.
 * The add pipeline publishes it after a successful persist. The handler checks for cancellation
 * and forwards only the pool id.
 */
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class  CorePoolUpdateNotification : INotification
    {
        /// <summary>
        /// Passed to the publisher as is; there is no null or empty check here.
        /// </summary>
        public string CorePoolId { get; init; }
    }

    internal sealed class CorePoolUpdateNotificationHandler : INotificationHandler<CorePoolUpdateNotification>
    {
        private readonly ICorePoolEventPublisher _corePoolEventPublisher;


        public CorePoolUpdateNotificationHandler(
            ICorePoolEventPublisher corePoolEventPublisher)
        {
            _corePoolEventPublisher = corePoolEventPublisher ?? throw new ArgumentNullException(nameof(corePoolEventPublisher));
        }


        public async Task Handle(CorePoolUpdateNotification notification, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await _corePoolEventPublisher.PublishCorePoolUpdatedEvent(notification.CorePoolId, cancellationToken).ConfigureAwait(false);
        }
    }
}
