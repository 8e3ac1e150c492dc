using System;

namespace jalridex.mdss.remediations
{
    /// <summary>
    /// Represents the result of an object upload operation.
    /// </summary>
    public sealed class UploadObjectResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UploadObjectResult"/> class.
        /// </summary>
        /// <param name="etag">The etag of the uploaded object.</param>
        /// <param name="path">The path of the uploaded object.</param>
        /// <param name="lastModifiedTime">The last modified time of the uploaded object.</param>
        /// <param name="objectStorageMetadata">The metadata of the uploaded object.</param>
        public UploadObjectResult(string etag, string path, DateTime lastModifiedTime, string? objectStorageMetadata)
        {
            // Values are stored without checks; a null metadata string is allowed and expected, as
            // its type is nullable.
            Etag = etag;
            Path = path;
            LastModifiedTime = lastModifiedTime;
            ObjectStorageMetadata = objectStorageMetadata;
        }

        /// <summary>
        /// Gets the etag of the uploaded object.
        /// </summary>
        public string Etag { get; }

        /// <summary>
        /// Gets the path of the uploaded object.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Gets the last modified time of the uploaded object.
        /// </summary>
        public DateTime LastModifiedTime { get; }

        /// <summary>
        /// Gets the metadata of the uploaded object.
        /// </summary>
        public string? ObjectStorageMetadata { get; }
    }
}
