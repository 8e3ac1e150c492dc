/*
 * Immutable request describing a move. It holds the source storage, the destination storage as the
 * AmazonSdk-specific storage message, the object and the scan it belongs to, the information used
 * to download it, and the original path used to look up its identity. All six constructor
 * arguments are required. The destination account is an optional init property and may stay null.
 */
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.amazonsdk.service;

internal sealed class MoveObjectCommandRequest : IRequest<MoveObjectCommandResponse>
{
    public MoveObjectCommandRequest(StorageMessage source, AmazonSdkStorageMessage destination, ObjectMessage sourceObject, ScanMessage scan, 
        DownloadObjectInformation objectDownloadInformation, string originalObjectPath)
    {
        SourceStorage = source ?? throw new ArgumentNullException(nameof(source));
        DestinationStorage = destination ?? throw new ArgumentNullException(nameof(destination));
        SourceObject = sourceObject ?? throw new ArgumentNullException(nameof(sourceObject));
        Scan = scan ?? throw new ArgumentNullException(nameof(scan));
        ObjectDownloadInformation = objectDownloadInformation ?? throw new ArgumentNullException(nameof(objectDownloadInformation));
        OriginalObjectPath = originalObjectPath ?? throw new ArgumentNullException(nameof(originalObjectPath));
    }

    public StorageMessage SourceStorage { get; }
    public AmazonSdkStorageMessage DestinationStorage { get; }
    public ObjectMessage SourceObject { get; }
    public ScanMessage Scan { get; }
    public DownloadObjectInformation ObjectDownloadInformation { get; }
    public string OriginalObjectPath { get; }
    public AccountMessage DestinationAccount { get; init; }
}
