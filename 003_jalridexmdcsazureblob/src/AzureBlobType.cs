/*
 * Public mirror of the SDK's blob types; each member holds the SDK's value, so casts between them
 * keep the kind.
 */
using Azure.Storage.Blobs.Models;

namespace jalridex.mdcs.azureblob
{
    public enum AzureBlobType
    {
        Block = (int)BlobType.Block,
        
        Page = (int)BlobType.Page,
        
        Append = (int)BlobType.Append
    }
}
