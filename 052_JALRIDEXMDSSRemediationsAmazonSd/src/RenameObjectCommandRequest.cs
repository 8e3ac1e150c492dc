/*
 * Request to give an object a new name in the given storage. The storage, object and new name are
 * required and checked for null. The account is an optional init property and is passed to Rename
 * as it stands.
 */
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.amazonsdk.service;

internal sealed class RenameObjectCommandRequest : IRequest<RenameObjectCommandResponse>
{
    public RenameObjectCommandRequest(StorageMessage storage, ObjectMessage objectMessage, string newObjectName)
    {
        Storage = storage ?? throw new ArgumentNullException(nameof(storage));
        ObjectMessage = objectMessage ?? throw new ArgumentNullException(nameof(objectMessage));
        NewObjectName = newObjectName ?? throw new ArgumentNullException(nameof(newObjectName));
    }
    
    public StorageMessage Storage { get; }
    public ObjectMessage ObjectMessage { get; }
    public string NewObjectName { get; }
    public AccountMessage Account { get; init; }
}
