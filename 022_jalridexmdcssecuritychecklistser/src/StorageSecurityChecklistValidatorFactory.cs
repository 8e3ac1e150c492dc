/*
 * Creates the validator that runs a security checklist against one storage. Only Amazon S3
 * storages are accepted. On each call, the factory passes its three shared dependencies, plus the
 * storage and the checklist, to a new AmazonS3SecurityChecklistValidator.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using System;

namespace jalridex.mdcs.security.checklist.service
{
    /// <summary>
    /// Provides methods for creating <see cref="IStorageSecurityChecklistValidator"/>.
    /// </summary>
    public sealed class StorageSecurityChecklistValidatorFactory : IStorageSecurityChecklistValidatorFactory
    {
        private readonly ISecurityChecklistProvider _securityChecklistProvider;
        private readonly IAmazonS3SecurityChecklistItemHandlerFactory _amazonS3SecurityChecklistItemHandlerFactory;
        private readonly ISecurityChecklistScoreCalculator _securityChecklistScoreCalculator;

        public StorageSecurityChecklistValidatorFactory(ISecurityChecklistProvider securityChecklistProvider, IAmazonS3SecurityChecklistItemHandlerFactory amazonS3SecurityChecklistItemHandlerFactory, ISecurityChecklistScoreCalculator securityChecklistScoreCalculator)
        {
            // All three dependencies are required up front, so no validator from this factory is
            // built with a null collaborator.
            _securityChecklistProvider = securityChecklistProvider ?? throw new ArgumentNullException(nameof(securityChecklistProvider));
            _amazonS3SecurityChecklistItemHandlerFactory = amazonS3SecurityChecklistItemHandlerFactory ?? throw new ArgumentNullException(nameof(amazonS3SecurityChecklistItemHandlerFactory));
            _securityChecklistScoreCalculator = securityChecklistScoreCalculator ?? throw new ArgumentNullException(nameof(securityChecklistScoreCalculator));
        }

        /// <inheritdoc />
        public IStorageSecurityChecklistValidator CreateStorageSecurityChecklistValidator(Storage storage, SecurityChecklist securityChecklist)
        {
            // Any other vendor type is rejected with a SecurityChecklistException that names that
            // vendor.
            if (storage.StorageType.VendorType != StorageVendorType.AmazonS3)
            {
                throw new SecurityChecklistException(
                    $"CreateStorageSecurityChecklistService: Failed to create service for storage vendor type ({storage.StorageType.VendorType}). " +
                    $"Security checklist is supported for {nameof(StorageVendorType.AmazonS3)} only.");
            }

            // The cast expects a storage whose vendor type is AmazonS3 to be an AmazonS3Storage at
            // runtime; any other Storage subtype throws InvalidCastException here.
            return new AmazonS3SecurityChecklistValidator(_securityChecklistProvider, _amazonS3SecurityChecklistItemHandlerFactory, _securityChecklistScoreCalculator, (AmazonS3Storage) storage, securityChecklist);
        }
    }
}
