/*
 * Picks the storage-type validator that matches an update request's runtime type, returning a new
 * validator instance on each call. Null or an unlisted request type throws
 * ArgumentOutOfRangeException. The five cases mirror those in
 * AmendExistingStorageCommandRequestConverter, so a new storage kind needs an arm in both.
 */
using System;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class StorageTypeValidatorFactory : IStorageTypeValidatorFactory
    {
        public IStorageTypeValidator CreateStorageTypeValidator(UpdateStorageCommandRequest request) =>
            request switch
            {
                UpdateAwsStorageCommandRequest _ =>
                    new AwsStorageTypeValidator(),
                UpdateAzureBlobStorageCommandRequest _ =>
                    new AzureBlobStorageTypeValidator(),
                UpdateBoxStorageCommandRequest _ =>
                    new BoxStorageTypeValidator(),
                UpdateOneDriveStorageCommandRequest _ =>
                    new OneDriveStorageTypeValidator(),
                UpdateSmbStorageCommandRequest _ =>
                    new SmbStorageTypeValidator(),
                _ => throw new ArgumentOutOfRangeException(nameof(request))
            };
    }
}
