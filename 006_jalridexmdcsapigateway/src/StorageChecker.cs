/*
 * Confirms that a storage exists and is an Amazon S3 storage before security checklist actions run
 * on it. The verify and activation handlers both call it and stop on any result other than
 * Success.
 */
using System;

using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

public sealed class StorageChecker: IStorageChecker
{
    private readonly IStorageProvider _storageProvider;
    
    public StorageChecker(IStorageProvider storageProvider)
    {
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
    }
    
    public async Task<CheckStorageResult> CheckStorageExistsAndIsOfTypeAmazonS3(string storageId, CancellationToken cancellationToken = default)
    {
        var storage = await _storageProvider.GetById(storageId, cancellationToken).ConfigureAwait(false);
        // An unknown Id returns FailedStorageNotFound with Storage left null.
        if (storage == null)
        {
            return new CheckStorageResult
            {
                Result = CheckStorageResult.ResultType.FailedStorageNotFound,
                ResponseKey = UiLocalizationKey.SecurityChecklist.FailedToPerformActionOnSecurityChecklistStorageNotFound,
                ResponseMessage = UiLocalizationMessage.SecurityChecklist.FailedToPerformActionOnSecurityChecklistStorageNotFound,
            };
        }

        // The test reads the vendor type of the loaded storage. A non-S3 storage is still returned
        // so callers can echo it in their responses.
        if (storage.StorageType.VendorType != StorageVendorType.AmazonS3)
        {
            return new CheckStorageResult
            {
                Result = CheckStorageResult.ResultType.FailedStorageNotOfTypeAmazonS3,
                ResponseKey = UiLocalizationKey.SecurityChecklist.FailedToPerformActionOnSecurityChecklistStorageNotOfTypeAmazonS3,
                ResponseMessage = UiLocalizationMessage.SecurityChecklist.FailedToPerformActionOnSecurityChecklistStorageNotOfTypeAmazonS3,
                Storage = storage,
            };
        }

        // Success carries the storage but no localization key or message.
        return new CheckStorageResult
        {
            Result = CheckStorageResult.ResultType.Success,
            Storage = storage,
        };
    }
}
