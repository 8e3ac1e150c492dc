/*
 * Carries to notification handlers the storage type whose license is to be refreshed.
 */
using JetBrains.Annotations;
using MediatR;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    [UsedImplicitly]
    internal sealed class RefreshStorageLicenseNotification : INotification
    {
        public StorageType StorageType { get; init; }
    }
}
