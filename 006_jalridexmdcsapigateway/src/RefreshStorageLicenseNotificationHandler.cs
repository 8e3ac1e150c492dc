/*
 * Handles RefreshStorageLicenseNotification by checking cancellation and then asking
 * IStorageLicenseClient to refresh the license for the notification's StorageType. The storage
 * type is forwarded unchanged, and a failure from the license client propagates out of Handle.
 */
using JetBrains.Annotations;
using MediatR;
using jalridex.mdcs.license.client;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    [UsedImplicitly]
    internal sealed class RefreshStorageLicenseNotificationHandler : INotificationHandler<RefreshStorageLicenseNotification>
    {
        private readonly IStorageLicenseClient _storageLicenseClient;

        public RefreshStorageLicenseNotificationHandler(IStorageLicenseClient storageLicenseClient) =>
            _storageLicenseClient = storageLicenseClient ?? throw new ArgumentNullException(nameof(storageLicenseClient));

        public async Task Handle(RefreshStorageLicenseNotification notification, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await _storageLicenseClient.RefreshStorageLicense(notification.StorageType, cancellationToken).ConfigureAwait(false);
        }
    }
}
