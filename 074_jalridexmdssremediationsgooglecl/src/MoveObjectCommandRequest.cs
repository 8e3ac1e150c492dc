/*
 * Carries the inputs of one move: source and destination storages, the object, its scan, download
 * details, original path and an optional destination account.
 */
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.googlecloud.service
{
    internal sealed class MoveObjectCommandRequest : IRequest<MoveObjectCommandResponse>
    {
        /// <summary>
        /// Every argument is required and a null throws. The destination is always a Google Cloud storage,
        /// while the source can be any storage type.
        /// </summary>
        public MoveObjectCommandRequest(StorageMessage source, StorageMessage destination, ObjectMessage sourceObject, ScanMessage scan, DownloadObjectInformation objectDownloadInformation, string originalObjectPath)
        {
            SourceStorage = source ?? throw new ArgumentNullException(nameof(source));
            // The cast runs before the null check. A non-null destination of another storage type
            // throws InvalidCastException, while null casts to null and reaches the
            // ArgumentNullException.
            DestinationStorage = (GoogleCloudStorageMessage)destination ?? throw new ArgumentNullException(nameof(destination));
            SourceObject = sourceObject ?? throw new ArgumentNullException(nameof(sourceObject));
            Scan = scan ?? throw new ArgumentNullException(nameof(scan));
            ObjectDownloadInformation = objectDownloadInformation ?? throw new ArgumentNullException(nameof(objectDownloadInformation));
            OriginalObjectPath = originalObjectPath ?? throw new ArgumentNullException(nameof(originalObjectPath));
        }
        public StorageMessage SourceStorage { get; }
        
        public GoogleCloudStorageMessage DestinationStorage { get; }
        
        public ObjectMessage SourceObject { get; }
        
        public ScanMessage Scan { get; }
        
        public DownloadObjectInformation ObjectDownloadInformation { get; }
        
        public string OriginalObjectPath { get; }

        /// <summary>
        /// This is optional and set by initializer. No check is made, so it stays null when it is
        /// not given.
        /// </summary>
        public AccountMessage DestinationAccount { get; init; }
    }
}
