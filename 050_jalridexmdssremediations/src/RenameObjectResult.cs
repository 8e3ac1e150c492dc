using System;

namespace jalridex.mdss.remediations
{
    /// <summary>
    /// Represents the result of an object rename operation.
    /// </summary>
    public sealed class RenameObjectResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RenameObjectResult"/> class.
        /// </summary>
        /// <param name="etag">The etag of the renamed object.</param>
        /// <param name="path">The path of the renamed object.</param>
        /// <param name="lastModifiedTime">The last modified time of the renamed object.</param>
        public RenameObjectResult(string etag, string path, DateTime lastModifiedTime)
        {
            // No argument checks are made, so a null etag or path is stored as given.
            Etag = etag;
            Path = path;
            LastModifiedTime = lastModifiedTime;
        }

        /// <summary>
        /// Gets the etag of the renamed object.
        /// </summary>
        public string Etag { get; }

        /// <summary>
        /// Gets the path of the renamed object.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Gets the last modified time of the renamed object.
        /// </summary>
        public DateTime LastModifiedTime { get; }
    }
}
