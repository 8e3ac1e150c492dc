/*
 * Carries the id of a newly added storage to notification handlers.
 */
using JetBrains.Annotations;
using MediatR;

namespace jalridex.mdcs.api.gateway
{
    [UsedImplicitly]
    internal sealed class NewStorageAddedNotification : INotification
    {
        public string StorageId { get; init; }
    }
}
