/*
 * Resolves download information for one OneDrive object. It reads the drive and item ids from the
 * object's stored metadata and checks that the storage is a OneDrive storage. It then fetches that
 * drive item using the storage's serialized credentials and hands the item to the presigned-URL
 * service, whose result is returned. Failures in the fetch or the URL step are rethrown as
 * DownloadInformationRetrieveException with the original as inner exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.discovery.onedrive.service;
using jalridex.mdcs.microsoft;
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.onedrive.service;

internal sealed class DownloadInformationRetriever : IDownloadInformationRetriever
{
    private readonly IPresignedUrlService _presignedUrlService;
    private readonly IDriveItemsRequestsFactory _driveItemsRequestsFactory;

    public DownloadInformationRetriever(IPresignedUrlService presignedUrlService,
        IDriveItemsRequestsFactory driveItemsRequestsFactory)
    {
        _presignedUrlService = presignedUrlService ?? throw new ArgumentNullException(nameof(presignedUrlService));
        _driveItemsRequestsFactory =
            driveItemsRequestsFactory ?? throw new ArgumentNullException(nameof(driveItemsRequestsFactory));
    }

    public async Task<DownloadObjectInformation> Get(StorageMessage storageMessage, AccountMessage accountMessage,
        ObjectDownloadMetadata objectDownloadMetadata, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Metadata of another type, or with no stored string, gives empty input, which reaches the
        // parser instead of failing here.
        var objectMetadata = (objectDownloadMetadata as OneDriveObjectDownloadMetadata)?.ObjectStorageMetadata ?? string.Empty;

        // This check and the cast check below sit outside the try, so their exceptions reach the
        // caller directly rather than wrapped.
        var linkInformation = JsonParser<OneDriveObjectStorageMetadata>.Deserialize(objectMetadata) ??
                              throw new DownloadInformationRetrieveException(
                                  $"Could not deserialize drive item {objectMetadata}");
        OneDriveStorageMessage oneDriveStorageMessage = storageMessage as OneDriveStorageMessage ??
                                                        throw new DownloadInformationRetrieveException(
                                                            $"Could not cast storage received {storageMessage.Name} to onedrive storage");
        try
        {
            var driveItem = await _driveItemsRequestsFactory.GetFileByDriveAndItemId(
                    linkInformation.DriveId,
                    linkInformation.DriveItemId,
                    JsonParser<OneDriveStorageCredentialsMessage>.Serialize(
                        oneDriveStorageMessage.OneDriveStorageCredentials) ?? string.Empty).Execute(cancellationToken)
                .ConfigureAwait(false);
            // The exception for a missing item is caught just below and rethrown wrapped, so
            // callers never see it bare.
            if (driveItem is null)
                throw new ArgumentNullException("newItem");

            return _presignedUrlService.GeneratePreSignedUrl(driveItem, cancellationToken);
        }
        catch (Exception e)
        {
            // Every exception is wrapped here, including cancellation raised by Execute, so
            // callers must inspect the inner exception to tell them apart.
            throw new DownloadInformationRetrieveException("Could not retrieve download information", e);
        }
    }
}
