/*
 * Builds download information for one Box object on request. It reads the user and object ids out
 * of the JSON storage metadata, then opens a client acting as that user with the storage's
 * credentials. Finally it asks the presigned URL service for a URL for that object, passing the
 * object's size.
 */
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using Log = Serilog.Log;


namespace jalridex.mdss.discovery.box.service;

internal sealed class DownloadInformationRetriever : IDownloadInformationRetriever
{
    private readonly IBoxClientFactory _boxClientFactory;
    private readonly IPresignedUrlService _presignedUrlService;
    public DownloadInformationRetriever(IBoxClientFactory boxClientFactory, IPresignedUrlService presignedUrlService)
    {
        _boxClientFactory = boxClientFactory ?? throw new ArgumentNullException(nameof(boxClientFactory));
        _presignedUrlService = presignedUrlService ?? throw new ArgumentNullException(nameof(presignedUrlService));
    }
    public async Task<DownloadObjectInformation> Get(StorageMessage storageMessage, AccountMessage accountMessage,
        ObjectDownloadMetadata objectDownloadMetadata,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // This cast to the Box-specific subclass sits outside the try, so metadata of another type
        // throws InvalidCastException rather than DownloadInformationRetrieveException.
        var objectMetadata = ((BoxObjectDownloadMetadata)objectDownloadMetadata).ObjectStorageMetadata;

        BoxObjectStorageMetadata? boxObjectStorageMetadata =
            JsonParser<BoxObjectStorageMetadata>.Deserialize(objectMetadata);

        // A null parse result fails at once, with the raw metadata text in the message.
        if (boxObjectStorageMetadata == null)
        {
            throw new DownloadInformationRetrieveException("Could not deserialize object storage metadata for " + objectMetadata);
        }
        try
        {
            BoxStorageMessage boxStorageMessage = (BoxStorageMessage)storageMessage;
            IBoxClient boxClient = await _boxClientFactory.CreateUserClient(boxStorageMessage.BoxStorageCredentials, boxObjectStorageMetadata!.UserId, cancellationToken).ConfigureAwait(false);
            return _presignedUrlService.GeneratePreSignedUrl(boxClient,boxObjectStorageMetadata!.ObjectId, objectDownloadMetadata.ObjectSize, cancellationToken);
        }
        catch (Exception exception)
        {
            // Any failure in the storage cast, client creation or URL generation, cancellation
            // included, is rethrown as DownloadInformationRetrieveException with the original as
            // inner exception.
            throw new DownloadInformationRetrieveException("Could not retrieve download information", exception);
        }
    }
}
