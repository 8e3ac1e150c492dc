/*
 * MediatR notification carrying the Id of a storage that has been deleted.
 */
namespace jalridex.mdcs.api.gateway;

using MediatR;

internal sealed class StorageDeletedNotification : INotification
{
    public string StorageId { get; init; }
}
