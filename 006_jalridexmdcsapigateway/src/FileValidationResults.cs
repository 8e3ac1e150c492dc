/*
 * Extends the storage validation result with what a successful single-file check found, one type
 * per storage kind. The extra members are internal, so only gateway code reads them.
 */
using Amazon.S3.Model;
using Box.V2.Models;
using Microsoft.Graph.Models;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.microsoft;

namespace jalridex.mdcs.api.gateway
{
    public sealed class AmazonS3FileValidationResult : StorageValidationResult
    {
        internal S3Object File { get; init; }
    }

    public sealed class AzureBlobFileValidationResult : StorageValidationResult
    {
        internal AzureBlobFile AzureBlobFile { get; init; }
    }

    public sealed class BoxFileValidationResult : StorageValidationResult
    {
        internal BoxFile File { get; init; }
        /// <summary>
        /// The user whose client found the file; BoxValidator sets it together with File.
        /// </summary>
        internal BoxUser User { get; init; }
    }

    public sealed class OneDriveFileValidationResult : StorageValidationResult
    {
        internal DriveItem File { get; init; }
        internal string DriveId { get; init; }
        internal OneDriveOwner Owner { get; init; }
    }
}
