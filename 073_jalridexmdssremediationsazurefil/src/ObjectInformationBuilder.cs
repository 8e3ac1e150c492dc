using jalridex.mdcs.common;
using jalridex.mdss.azurefiles;

namespace jalridex.mdss.remediations.azurefiles.service
{
    internal sealed class ObjectInformationBuilder(IPresignedUrlService presignedUrlService) : IObjectInformationBuilder
    {
        /// <summary>
        /// A read-only SAS link to the file at this path of the share, as 033 gives the scanner.
        /// </summary>
        public async Task<DownloadObjectInformation> CreateSdkDownloadObjectInformation(string objectPath, StorageMessage storageMessage, AccountMessage accountMessage,
            CancellationToken cancellationToken = default)
        {
            var storage = AzureFilesStorageMessage.From(storageMessage, accountMessage);
            var url = await presignedUrlService.GeneratePreSignedUrl(storage.AzureFilesCredentials, objectPath, cancellationToken).ConfigureAwait(false);
            return new RestDownloadObjectInformation(new Uri(url));
        }

        /// <summary>
        /// The upload location is a path from the share root, as the object paths are (a move places it under the
        /// destination's folder first).
        /// </summary>
        public ObjectUploadInformation CreateUploadObjectInformation(StorageMessage destinationStorageMessage, AccountMessage accountMessage, Stream uploadStream,
            string uploadLocation)
        {
            var storage = AzureFilesStorageMessage.From(destinationStorageMessage, accountMessage);
            return new AzureFilesObjectUploadInformation(storage, accountMessage, uploadStream, uploadLocation.TrimStart('/'));
        }
    }
}
