/*
 * Carries the storage, object and account that the delete handler passes unchanged to the object
 * operations service.
 */
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.googlecloud.service
{
    internal sealed class DeleteObjectCommandRequest : IRequest<DeleteObjectCommandResponse>
    {
        /// <summary>
        /// Both arguments are required. CurrentStorage is the storage that holds the object now.
        /// </summary>
        public DeleteObjectCommandRequest(StorageMessage currentStorage,
            ObjectMessage originalObjectMessage)
        {
            CurrentStorage = currentStorage ?? throw new ArgumentNullException(nameof(currentStorage));
            OriginalObjectMessage = originalObjectMessage ?? throw new ArgumentNullException(nameof(originalObjectMessage));
        }

        public StorageMessage CurrentStorage { get; }
        public ObjectMessage OriginalObjectMessage { get; }
        /// <summary>
        /// Optional and unchecked, unlike the two constructor arguments; it is set by an object
        /// initializer.
        /// </summary>
        public AccountMessage Account { get; init; }
    }
}
