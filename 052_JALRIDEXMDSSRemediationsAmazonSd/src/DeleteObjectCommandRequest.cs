/*
 * Request to delete one object from the storage it currently sits in. The constructor requires the
 * storage and the object. The account is an optional init property, so it may be null when it is
 * passed to Delete.
 */
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.amazonsdk.service;

internal sealed class DeleteObjectCommandRequest : IRequest<DeleteObjectCommandResponse>
{
    public DeleteObjectCommandRequest(StorageMessage currentStorage, ObjectMessage originalObjectMessage)
    {
        CurrentStorage = currentStorage ?? throw new ArgumentNullException(nameof(currentStorage));
        OriginalObjectMessage = originalObjectMessage ?? throw new ArgumentNullException(nameof(originalObjectMessage));
    }

    public StorageMessage CurrentStorage { get; }
    public ObjectMessage OriginalObjectMessage { get; }
    public AccountMessage Account { get; init; }
}
