using Azure.Storage.Blobs.Models;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.azureblob.service
{
    /// <summary>
    /// Builds a structured log template whose four placeholders bind, in order, to name, size,
    /// trimmed ETag and last-modified time.
    /// </summary>
    internal static class BlobItemExtensions
    {
        internal static TemplateLog GetLogInfo(this BlobItem blobObject)
        {
            return new TemplateLog("(objectPath: {objectPath}; objectSize: {objectSize}; objectHash: {objectHash}; objectLastModified: {objectLastModified})",
                new object[]
                {
                    blobObject.Name,
                    blobObject.GetSize(),
                    blobObject.TrimmedETag(),
                    blobObject.GetLastModifiedTime()
                });
        }
    }
}
