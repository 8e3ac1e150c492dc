/*
 * Carries a user id through MediatR as a notification; the handler passes that id to the refresh
 * token provider's DeleteAllByUserId, together with the same cancellation token. Cancellation is
 * checked once before that call.
 */
using MediatR;
using jalridex.mdcs.data.layer;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class DeleteRefreshTokensNotification : INotification
    {
        public string UserId { get; init; }
    }

    internal sealed class DeleteRefreshTokensNotificationHandler : INotificationHandler<DeleteRefreshTokensNotification>
    {
        private readonly IRefreshTokenProvider _refreshTokenProvider;

        public DeleteRefreshTokensNotificationHandler(IRefreshTokenProvider refreshTokenProvider)
        {
            // A null provider fails when the handler is built, not when the first notification
            // arrives.
            _refreshTokenProvider = refreshTokenProvider ?? throw new ArgumentNullException(nameof(refreshTokenProvider));
        }

        public async Task Handle(DeleteRefreshTokensNotification notification, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await _refreshTokenProvider.DeleteAllByUserId(notification.UserId, cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
