/*
 * Lists one folder level of a bucket page by page, yielding each page's files together with the
 * subfolder prefixes it reports. With "/" as the delimiter, deeper content is returned only as
 * prefixes, which the caller must follow itself to recurse.
 */
using Google.Apis.Storage.v1.Data;
using Object = Google.Apis.Storage.v1.Data.Object;
using Google.Cloud.Storage.V1;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.discovery.googlecloud.service
{
    internal sealed class ObjectsRetriever : IObjectsRetriever
    {
        
        public async IAsyncEnumerable<(IEnumerable<Object> Objects, IEnumerable<string>
            FolderKeys)> GetObjectsRecursive(StorageClient client, GoogleCloudStorageMessage storageMessage, 
            DiscoveryInformation discoveryInformation, [System.Runtime.CompilerServices
                .EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The folder is listed as "folder/", so that "folder-other.txt" and "folder2/" stay out.
            var prefix = discoveryInformation.GetPrefix(storageMessage);
            // Each raw response holds at most 1000 entries.
            ListObjectsOptions listOptions = new()
            {
                Delimiter = "/", 
                PageSize = 1000
            };

            await foreach (var objectResponse in client
                               .ListObjectsAsync(storageMessage.GoogleCloudStorageSource.BucketName,
                                   string.IsNullOrEmpty(prefix) || prefix.EndsWith('/') ? prefix : prefix + "/",
                                   listOptions).AsRawResponses().WithCancellation(cancellationToken))
            {
                // Pages with neither items nor prefixes are skipped and produce no yield.
                if (objectResponse.Items != null || objectResponse.Prefixes != null)
                {
                    // Folder marker objects and objects filtered out as empty are dropped. Where
                    // is lazy, so this filter runs only when the caller enumerates the items.
                    var allItems = (objectResponse.Items ?? Enumerable.Empty<Object>()).Where(o => !o.Name.IsFolder() && !o.Size.GetValueOrDefault().ShouldIgnoreEmptyObject());
                    listOptions.PageToken = objectResponse.NextPageToken;
                    yield return (allItems, objectResponse.Prefixes ?? Array.Empty<string>());
                }
            }
        }
    }
}
