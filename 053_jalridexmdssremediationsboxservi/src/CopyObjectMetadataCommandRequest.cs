/*
 * Carries the source and destination storages and object messages for a metadata copy. The
 * constructor rejects every null argument, so the handler uses all four without checks.
 */
using MediatR;

namespace jalridex.mdss.remediations.box.service
{
    internal sealed class CopyObjectMetadataCommandRequest : IRequest<CopyObjectMetadataCommandResponse>
    {
        public CopyObjectMetadataCommandRequest(StorageMessage sourceStorage, StorageMessage destinationStorage, ObjectMessage sourceObjectMessage, ObjectMessage destinationObjectMessage)
        {
            SourceStorage = sourceStorage ?? throw new ArgumentNullException(nameof(sourceStorage));
            DestinationStorage = destinationStorage ?? throw new ArgumentNullException(nameof(destinationStorage));
            SourceObjectMessage = sourceObjectMessage ?? throw new ArgumentNullException(nameof(sourceObjectMessage));
            DestinationObjectMessage = destinationObjectMessage ?? throw new ArgumentNullException(nameof(destinationObjectMessage));
        }
        
        public StorageMessage SourceStorage { get; }
        public StorageMessage DestinationStorage { get; }
        
        /// <summary>
        /// The source object message is passed to CopyMetadata as the object copied from. The
        /// destination message identifies the uploaded copy and also builds the retry context.
        /// </summary>
        public ObjectMessage SourceObjectMessage { get; }
        public ObjectMessage DestinationObjectMessage { get; }
    }
}
