using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdcs.box
{
    /// <summary>
    ///     Creates metadata for binary items.
    /// </summary>
    internal sealed class BoxItemMetadataCreator :
        StorageApiRequest<Dictionary<string, object>>,
        IBoxItemMetadataCreator
    {
        /// <summary>
        /// The file ID and metadata are fixed for the life of this instance, so every retry targets
        /// the same file with the same values.
        /// </summary>
        private readonly IBoxClient _userClient;
        private readonly string _fileId;
        private readonly BoxFileMetadata _boxFileMetadata;

        /// <summary>
        /// Initializes a new instance of <see cref="BoxItemMetadataCreator"/> class.
        /// </summary>
        /// <param name="userClient">The client used to communicate with Box API.</param>
        /// <param name="fileId">The unique identifier for the file which needs metadata on creation.</param>
        /// <param name="boxFileMetadata">The information needed to create a metadata on item of type file.</param>
        /// <param name="asyncRetryPolicy">The policy configured to execute retries for this request.</param>
        public BoxItemMetadataCreator(
            IBoxClient userClient,
            string fileId,
            BoxFileMetadata boxFileMetadata,
            IAsyncPolicy asyncRetryPolicy)
            : base(asyncRetryPolicy)
        {
            // Only null is rejected here; an empty file ID passes through and reaches the Box call
            // unchanged.
            _userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
            _fileId = fileId ?? throw new ArgumentNullException(nameof(fileId));
            _boxFileMetadata = boxFileMetadata ?? throw new ArgumentNullException(nameof(boxFileMetadata));
        }

        /// <inheritdoc />
        protected sealed override Func<Context, CancellationToken, Task<Dictionary<string, object>>> DoAction()
        {
            // Values, scope and template are read from the metadata object when each attempt runs,
            // not when the creator is built, so the Box call sees their state at that moment.
            return async (_, _) => await _userClient
                .MetadataManager
                .CreateFileMetadataAsync(_fileId,
                    _boxFileMetadata.MetadataValues,
                    _boxFileMetadata.Scope,
                    _boxFileMetadata.Template)
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        protected sealed override void HandleException(Exception exception)
        {
            // Failures surface as a metadata cloner exception rather than a general request
            // exception, so callers can handle metadata failures separately from item lookups.
            throw new BoxMetadataClonerException(
                $"Failed to create metadata for file with ID {_fileId}.",
                exception);
        }

        /// <inheritdoc />
        protected sealed override RequestContext GetContext()
        {
            // Only the file ID is logged; metadata values are left out of the context data.
            return new RequestContext
            {
                OperationKey = nameof(BoxItemMetadataCreator),
                Data = $"Box file ID: {_fileId}"
            };
        }
    }
}
