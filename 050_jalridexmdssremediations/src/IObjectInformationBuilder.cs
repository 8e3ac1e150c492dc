using jalridex.mdcs.common;

namespace jalridex.mdss.remediations;

/// <summary>
/// Builds the protocol's download and upload descriptions of an object for <see cref="IObjectOperationsService"/>.
/// </summary>
public interface IObjectInformationBuilder
{
    Task<DownloadObjectInformation> CreateSdkDownloadObjectInformation(string objectPath, StorageMessage storageMessage, AccountMessage accountMessage, CancellationToken cancellationToken = default);
    ObjectUploadInformation CreateUploadObjectInformation(StorageMessage destinationStorageMessage, AccountMessage accountMessage, Stream uploadStream, string uploadLocation);
}
