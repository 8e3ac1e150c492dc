/*
 * Looks up one file by path in an Azure file share and returns it as an AzureFilesObject. It
 * returns null when no finished file with exactly that name is found, or when the helper deems the
 * file empty. The path is resolved from the share root, and then the parent directory is listed
 * using the file name as a prefix. Any exception, including the "doesn't exist" error raised
 * inside, is rethrown as ObjectDiscoveryException carrying the path.
 */
using Azure;
using Azure.Storage.Files.Shares;
using Azure.Storage.Files.Shares.Models;
using Azure.Storage.Files.Shares.Specialized;
using jalridex.mdcs.common;
using jalridex.mdss.azurefiles;
using Serilog;

namespace jalridex.mdss.discovery.azurefiles.service;
internal sealed class SingleObjectRetriever : ISingleObjectRetriever
{
    public async Task<AzureFilesObject?> GetSingleObject(ShareClient shareClient, AzureFilesStorageMessage storageMessage, string objectPath, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            ShareDirectoryClient rootDirectoryClient = shareClient.GetRootDirectoryClient();

            ShareFileClient fileClient = rootDirectoryClient.GetFileClient(objectPath);
            // A prefix listing for "report.csv" can also return "report.csv.bak", which is why the
            // exact ordinal name match below is needed.
            IAsyncEnumerable<Page<ShareFileItem>> filesPager = fileClient.GetParentShareDirectoryClient().GetFilesAndDirectoriesAsync(new ShareDirectoryGetFilesAndDirectoriesOptions { Traits = ShareFileTraits.All, Prefix = fileClient.Name }, cancellationToken).AsPages(pageSizeHint: 1000);

            AzureFilesObject? storageObject = null;
            await foreach (Page<ShareFileItem> filesInPage in filesPager.WithCancellation(cancellationToken))
            {
                // An empty page means nothing matched the prefix; the exception thrown here is
                // caught and wrapped by the catch below.
                if (filesInPage.Values.Count == 0)
                {
                    throw new ObjectDiscoveryException($"Azure file ({objectPath}) doesn't exist.");
                }

                ShareFileItem? fileItem = filesInPage.Values.FirstOrDefault(o => !o.IsDirectory && string.Equals(o.Name, fileClient.Name, StringComparison.Ordinal));

                // The first page holding a finished exact match ends the loop; a match whose
                // upload is unfinished lets the search continue on later pages.
                if (fileItem is not null &&
                    await fileClient.IsUploadFinished().ConfigureAwait(false))
                {
                    storageObject = fileClient.GetAzureFilesObject(fileItem);
                    break;
                }
            }
            if (storageObject == null)
            {
                return null;
            }
            
            // Only the empty-file case is logged; a file that was not found returns null silently.
            if (DiscoveredObjectHelper.ShouldIgnoreEmptyObject(storageObject.Size))
            {
                LogError(storageMessage, storageObject, "because it is empty");
                return null;
            }

            return storageObject;
        }
        catch (Exception e)
        {
            throw new ObjectDiscoveryException("Unable to retrieve object with path " + objectPath, e);
        }
    }

    /// <summary>
    /// The object's data objects come before the storage's, matching the order of the two templates
    /// in the message.
    /// </summary>
    private static void LogError(StorageMessage storageMessage, AzureFilesObject storageObject, string failedReason)
    {
        TemplateLog storageLog = storageMessage.GetLogInfo();
        TemplateLog objectLog = storageObject.GetLogInfo();
        Log.Error($"Failed to retrieve object {objectLog.Template} from storage {storageLog.Template} " + failedReason,
            objectLog.DataObjects.Concat(storageLog.DataObjects).ToArray());
    }
}
