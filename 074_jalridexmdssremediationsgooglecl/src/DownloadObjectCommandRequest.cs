/*
 * Groups the storage, object and download information that DownloadObjectCommandHandler needs to
 * fetch an object's stream.
 */
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.googlecloud.service
{
    internal sealed class DownloadObjectCommandRequest : IRequest<DownloadObjectCommandResponse>
    {
        /// <summary>
        /// All arguments are required, and a null throws at construction.
        /// </summary>
        public DownloadObjectCommandRequest(StorageMessage storage, ObjectMessage objectMessage, DownloadObjectInformation downloadObjectInformation)
        {
            Storage = storage ?? throw new ArgumentNullException(nameof(storage));
            ObjectMessage = objectMessage ?? throw new ArgumentNullException(nameof(objectMessage));
            DownloadObjectInformation = downloadObjectInformation ?? throw new ArgumentNullException(nameof(downloadObjectInformation));
        }
        
        /// <summary>
        /// Only the Id is read by the handler, for the error message of a failed download.
        /// </summary>
        public StorageMessage Storage { get; }
        
        public ObjectMessage ObjectMessage { get; }
        
        public DownloadObjectInformation DownloadObjectInformation { get; }
    }
}
