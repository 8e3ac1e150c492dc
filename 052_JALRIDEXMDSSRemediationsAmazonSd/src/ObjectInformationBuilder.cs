/*
 * Turns generic storage and account messages into Amazon SDK details for download, upload, delete
 * and rename. Each method first calls AmazonSdkStorageMessage.From, which reuses an already-typed
 * message or parses the source and credentials JSON, so bad input fails with
 * FailedToCreateMessagesException before any other work. Downloads alone go through the presigned
 * URL service; the others only wrap credentials, source and paths.
 */
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.amazonsdk.service;

internal sealed class ObjectInformationBuilder : IObjectInformationBuilder
{
    private readonly IPresignedUrlService _presignedUrlService;

    public ObjectInformationBuilder(IPresignedUrlService presignedUrlService)
    {
        // Failing at construction keeps every download call from meeting a null service later.
        _presignedUrlService = presignedUrlService ?? throw new ArgumentNullException(nameof(presignedUrlService));
    }

    public async Task<DownloadObjectInformation> CreateSdkDownloadObjectInformation(string objectPath, StorageMessage storageMessage, AccountMessage accountMessage, CancellationToken cancellationToken = default)
    {
        var amazonSdkStorageMessage = AmazonSdkStorageMessage.From(storageMessage, accountMessage);

        // The bucket comes from the parsed source, and objectPath is passed unchanged, without the
        // FolderLocation prefix that uploads get.
        Uri presignedUrl =
            await _presignedUrlService.GeneratePreSignedUrl(amazonSdkStorageMessage.AmazonSdkStorageCredentials,
                amazonSdkStorageMessage.AmazonSdkStorageSource.BucketName, objectPath, cancellationToken);
        return new RestDownloadObjectInformation(
            presignedUrl);
    }

    public ObjectUploadInformation CreateUploadObjectInformation(StorageMessage destinationStorageMessage, AccountMessage accountMessage,
        Stream uploadStream, string uploadLocation)
    {
        AmazonSdkStorageMessage storageMessage = AmazonSdkStorageMessage.From(destinationStorageMessage, accountMessage);
        // The upload location is combined with the source's FolderLocation, so uploads land under
        // that folder.
        return new AmazonSdkObjectUploadInformation(storageMessage, accountMessage, uploadStream, PathHelper.PrefixPath(storageMessage.AmazonSdkStorageSource.FolderLocation, uploadLocation));
    }

    public AmazonSdkObjectDeleteInformation CreateDeleteObjectInformation(StorageMessage storageMessage, AccountMessage accountMessage,
        ObjectMessage objectMessage)
    {
        AmazonSdkStorageMessage destinationStorageMessage = AmazonSdkStorageMessage.From(storageMessage, accountMessage);
        // The object's stored Path is used as given, with no folder prefix.
        return new AmazonSdkObjectDeleteInformation(destinationStorageMessage.AmazonSdkStorageCredentials, destinationStorageMessage.AmazonSdkStorageSource, objectMessage.Path);
    }

    public AmazonSdkObjectRenameInformation CreateRenameObjectInformation(StorageMessage storageMessage, AccountMessage accountMessage,
        ObjectMessage objectMessage, string newObjectName)
    {
        AmazonSdkStorageMessage amazonSdkStorageMessage = AmazonSdkStorageMessage.From(storageMessage, accountMessage);
        // Both the current path and current name travel with the new name.
        return new AmazonSdkObjectRenameInformation(amazonSdkStorageMessage.AmazonSdkStorageCredentials, amazonSdkStorageMessage.AmazonSdkStorageSource, objectMessage.Path, objectMessage.Name, newObjectName);
    }
}
