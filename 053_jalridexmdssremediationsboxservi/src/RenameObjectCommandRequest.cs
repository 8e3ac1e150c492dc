/*
 * Describes a rename. The constructor requires the storage, the object and the new name, while
 * Account is supplied by object initializer and passed to the service without a check.
 */
using MediatR;

namespace jalridex.mdss.remediations.box.service
{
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
}
