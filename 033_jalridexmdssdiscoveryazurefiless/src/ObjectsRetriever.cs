/*
 * Lists one directory level of an Azure file share page by page. For each page it yields the
 * finished, non-ignored files and the paths of the subdirectories found there. The starting
 * directory is the prefix from the discovery information, or the share root when that prefix is
 * blank. Subdirectories are not listed here; they come back only as path prefixes.
 */
using System.Runtime.CompilerServices;
using Azure;
using Azure.Storage.Files.Shares;
using Azure.Storage.Files.Shares.Models;
using jalridex.mdss.azurefiles;

namespace jalridex.mdss.discovery.azurefiles.service;

internal sealed class ObjectsRetriever : IObjectsRetriever
{
    public async IAsyncEnumerable<(IEnumerable<AzureFilesObject> discoveredObjects, IEnumerable<string> prefixes)> GetObjectsRecursive(ShareClient shareClient, AzureFilesStorageMessage storageMessage, DiscoveryInformation discoveryInformation,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        string folderLocation = discoveryInformation.GetPrefix(storageMessage);
        ShareDirectoryClient rootDirectoryClient = string.IsNullOrWhiteSpace(folderLocation) ? shareClient.GetRootDirectoryClient() : shareClient.GetDirectoryClient(folderLocation);

        // Traits = All asks the service for the extra attributes of each entry, and pages are
        // requested with a size hint of 1000 entries.
        IAsyncEnumerable<Page<ShareFileItem>> filesPager = rootDirectoryClient.GetFilesAndDirectoriesAsync(new ShareDirectoryGetFilesAndDirectoriesOptions { Traits = ShareFileTraits.All }, cancellationToken).AsPages(pageSizeHint: 1000);
        await foreach (Page<ShareFileItem> filesInPage in filesPager.WithCancellation(cancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            // Directories are dropped, as are files the helper deems ignorable by size; an entry
            // with no reported size is judged as size 0.
            var shareFileItems = filesInPage.Values.Where(o => !o.IsDirectory && !DiscoveredObjectHelper.ShouldIgnoreEmptyObject(o.FileSize.GetValueOrDefault()));
            var discoveredObjects = new List<AzureFilesObject>();
            foreach (var shareFileItem in shareFileItems)
            {
                ShareFileClient fileClient = rootDirectoryClient.GetFileClient(shareFileItem.Name);
                // A file whose upload is not yet finished is left out of this page's results.
                if (fileClient is not null &&
                    await fileClient.IsUploadFinished().ConfigureAwait(false))
                {
                    discoveredObjects.Add(fileClient.GetAzureFilesObject(shareFileItem));
                }
            }

            // This sequence is lazy, built only when the consumer enumerates it. Example: folder
            // "a/b/" and directory "c" give "a/b/c/", and at the root the same directory gives
            // "c/".
            IEnumerable<string> prefixes = filesInPage.Values
                .Where(o => o.IsDirectory)
                .Select(o => (string.IsNullOrWhiteSpace(folderLocation) ? "" : folderLocation.TrimEnd('/') + "/") + o.Name + "/");

            yield return new(discoveredObjects, prefixes);
        }
    }
}
