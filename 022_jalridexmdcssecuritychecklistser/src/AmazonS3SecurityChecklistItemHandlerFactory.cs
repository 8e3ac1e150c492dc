/*
 * Maps a checklist item title to the S3 handler that tests it. Each call creates a new handler and
 * gives it the one handler service the factory received, so every handler reaches S3 through that
 * same service instance. Titles without a case in the switch are rejected.
 */
using jalridex.mdcs.models;
using System;

namespace jalridex.mdcs.security.checklist.service
{
    /// <summary>
    /// Provides methods for creating <see cref="IAmazonS3SecurityChecklistItemHandler"/>.
    /// </summary>
    public sealed class AmazonS3SecurityChecklistItemHandlerFactory : IAmazonS3SecurityChecklistItemHandlerFactory
    {
        private readonly IAmazonS3SecurityChecklistItemHandlerService _amazonS3SecurityChecklistItemHandlerService;

        public AmazonS3SecurityChecklistItemHandlerFactory(IAmazonS3SecurityChecklistItemHandlerService amazonS3SecurityChecklistItemHandlerService)
        {
            // The handlers do not check their service argument, so this guard keeps every handler
            // built here from holding a null service.
            _amazonS3SecurityChecklistItemHandlerService = amazonS3SecurityChecklistItemHandlerService ?? throw new ArgumentNullException(nameof(amazonS3SecurityChecklistItemHandlerService));
        }

        /// <inheritdoc />
        public IAmazonS3SecurityChecklistItemHandler CreateAmazonS3SecurityChecklistItemHandler(SecurityChecklistItemTitle amazonS3SecurityChecklistItemTitle)
        {
            // Eight titles are mapped; any other value, including an undefined enum value, throws
            // ArgumentOutOfRangeException carrying the title both as the actual value and in the
            // message.
            return amazonS3SecurityChecklistItemTitle switch
            {
                SecurityChecklistItemTitle.HttpsOnly => new AmazonS3HttpsHandler(_amazonS3SecurityChecklistItemHandlerService),
                SecurityChecklistItemTitle.AuthenticatedAccessOnly => new AmazonS3AuthenticatedAccessHandler(_amazonS3SecurityChecklistItemHandlerService),
                SecurityChecklistItemTitle.BucketVersioning => new AmazonS3BucketVersionHandler(_amazonS3SecurityChecklistItemHandlerService),
                SecurityChecklistItemTitle.BucketServerSideEncryption => new AmazonS3BucketServerSideEncryptionHandler(_amazonS3SecurityChecklistItemHandlerService),
                SecurityChecklistItemTitle.BucketAccessLogging => new AmazonS3BucketAccessLoggingHandler(_amazonS3SecurityChecklistItemHandlerService),
                SecurityChecklistItemTitle.LeastPrivilegePrinciple => new AmazonS3LeastPrivilegePrincipleHandler(_amazonS3SecurityChecklistItemHandlerService),
                SecurityChecklistItemTitle.BucketReplication => new AmazonS3BucketCrossRegionReplicationHandler(_amazonS3SecurityChecklistItemHandlerService),
                SecurityChecklistItemTitle.BucketLockConfiguration => new AmazonS3BucketObjectLockHandler(_amazonS3SecurityChecklistItemHandlerService),
                _ => throw new ArgumentOutOfRangeException(nameof(amazonS3SecurityChecklistItemTitle), amazonS3SecurityChecklistItemTitle, $"AmazonS3 security checklist does not support this item yet ({amazonS3SecurityChecklistItemTitle})")
            };
        }
    }
}
