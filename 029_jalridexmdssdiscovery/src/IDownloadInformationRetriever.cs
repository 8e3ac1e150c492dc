/*
 * Resolves the download information for one object from its storage, account and download
 * metadata.
 */
using jalridex.mdcs.common;
namespace jalridex.mdss.discovery;

public interface IDownloadInformationRetriever
{
    Task<DownloadObjectInformation> Get(StorageMessage storageMessage, AccountMessage accountMessage,
        ObjectDownloadMetadata objectDownloadMetadata, CancellationToken cancellationToken = default);
}
