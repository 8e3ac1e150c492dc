/*
 * Collects what a move needs: the source storage and object, a Box destination storage, the scan,
 * the download information, the original object path used for the identity lookup, and the Box
 * upload info. The constructor rejects null for each of these, while DestinationAccount is set by
 * initializer and not checked.
 */
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.box.service
{
    internal sealed class MoveObjectCommandRequest : IRequest<MoveObjectCommandResponse>
    {
        public MoveObjectCommandRequest(StorageMessage source, BoxStorageMessage destination, ObjectMessage sourceObject, ScanMessage scan, DownloadObjectInformation objectDownloadInformation, string originalObjectPath, BoxUploadInfo boxUploadInfo)
        {
            SourceStorage = source ?? throw new ArgumentNullException(nameof(source));
            DestinationStorage = destination ?? throw new ArgumentNullException(nameof(destination));
            SourceObject = sourceObject ?? throw new ArgumentNullException(nameof(sourceObject));
            Scan = scan ?? throw new ArgumentNullException(nameof(scan));
            ObjectDownloadInformation = objectDownloadInformation ?? throw new ArgumentNullException(nameof(objectDownloadInformation));
            OriginalObjectPath = originalObjectPath ?? throw new ArgumentNullException(nameof(originalObjectPath));
            BoxUploadInfo = boxUploadInfo ?? throw new ArgumentNullException(nameof(boxUploadInfo)); ;
        }
        
        public BoxUploadInfo BoxUploadInfo { get; }
        public StorageMessage SourceStorage { get; }
        
        public BoxStorageMessage DestinationStorage { get; }
        
        /// <summary>
        /// The move handler rewrites this object's Name to its last path segment, so the instance
        /// does not keep its original name after a move.
        /// </summary>
        public ObjectMessage SourceObject { get; }
        
        public ScanMessage Scan { get; }
        
        public DownloadObjectInformation ObjectDownloadInformation { get; }
        
        public string OriginalObjectPath { get; }

        public AccountMessage DestinationAccount { get; init; }
    }
}
