/*
 * Decides whether an activation license covers the users found across all configured storages, and
 * projects the count a new storage would bring. Check walks every StorageVendorType in turn, and
 * GetStorageLicenseResult pairs each vendor's licensed limit with GetTotalUsersCount. That method
 * reads a per-vendor cached total or computes it through SumUsersByStorageType. The computation
 * loads the vendor's storages, drops duplicates via the vendor's IStorageCustomQuery, and sums the
 * CountStorageUsers results from per-storage IUserRetriever instances. The cache keys built in
 * GetTotalUsersCount and InvalidateCache must match, since counting failures and outside callers
 * clear totals through InvalidateCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdss.caching;
using Serilog;

namespace jalridex.mdcs.license.service;

public sealed class UserLicenser : IUserLicenser
{
    private readonly IStorageProvider _storageProvider;
    private readonly IUserRetrieverFactory _userRetrieverFactory;
    private readonly IStorageQueryFactory _storageQueryFactory;
    /// <summary>
    /// Created once from the factory in the constructor and used for every cached users-count read
    /// and removal.
    /// </summary>
    private readonly ICacheHashService _cacheHashService;

    public UserLicenser(IStorageProvider storageProvider, IUserRetrieverFactory userRetrieverFactory,
        IStorageQueryFactory storageQueryFactory, ICacheServiceFactory cacheServiceFactory)
    {
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _userRetrieverFactory = userRetrieverFactory ?? throw new ArgumentNullException(nameof(userRetrieverFactory));
        _storageQueryFactory = storageQueryFactory ?? throw new ArgumentNullException(nameof(storageQueryFactory));
        _cacheHashService = (cacheServiceFactory ?? throw new ArgumentNullException(nameof(cacheServiceFactory)))
            .CreateHashService();
    }

    public async Task<LicenseValidationResponse> Check(ActivationLicense license,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (license is null)
            throw new ArgumentNullException(nameof(license));

        var storageLicenseValidationResults = new List<StorageLicenseValidation>();
        // Vendors are checked one after another in enum order, each awaiting its own cached or
        // freshly computed count.
        foreach (StorageVendorType storageVendorType in Enum.GetValues(typeof(StorageVendorType)))
        {
            var storageLicenseValidation =
                await GetStorageLicenseResult(license, storageVendorType, cancellationToken).ConfigureAwait(false);
            storageLicenseValidationResults.Add(storageLicenseValidation);
        }

        // The per-vendor results are filled in before the overall status is chosen, so they are
        // returned with every outcome.
        var licenseValidationResponse = GetLicenseValidationResponse(storageLicenseValidationResults);

        // A counting failure on any vendor outranks a limit breach, so
        // ErrorWhileFetchingUsersCount is reported even if another vendor exceeds its limit; Valid
        // needs every vendor counted and within its limit.
        if (storageLicenseValidationResults.Any(storageLicenseValidation =>
                storageLicenseValidation.AreUsersFetchedSuccessfully == false))
        {
            licenseValidationResponse.ValidationResult =
                LicenseValidationResponse.Types.ValidationResult.ErrorWhileFetchingUsersCount;
            return licenseValidationResponse;
        }

        // StorageLicenseResult is set on both return paths of GetStorageLicenseResult, so the
        // null-forgiving operator holds here.
        if (storageLicenseValidationResults.Any(storageLicenseValidation =>
                storageLicenseValidation.StorageLicenseResult!.IsValid == false))
        {
            licenseValidationResponse.ValidationResult =
                LicenseValidationResponse.Types.ValidationResult.UserLimitExceeded;
            return licenseValidationResponse;
        }

        licenseValidationResponse.ValidationResult = LicenseValidationResponse.Types.ValidationResult.Valid;
        return licenseValidationResponse;
    }

    private static LicenseValidationResponse GetLicenseValidationResponse(
        IEnumerable<StorageLicenseValidation> storageLicenseValidationResults)
    {
        var licenseValidationResponse = new LicenseValidationResponse();
        foreach (var storageLicenseValidation in storageLicenseValidationResults)
        {
            // Several vendors share one response field (S3Compatible with AmazonS3, DellIsilon with SmbCompatible);
            // whichever of them comes later in enum order overwrites the earlier one.
            switch (storageLicenseValidation.StorageVendorType)
            {
                case StorageVendorType.AmazonS3:
                case StorageVendorType.S3Compatible:
                    licenseValidationResponse.AmazonS3LicenseResult = storageLicenseValidation.StorageLicenseResult;
                    break;
                case StorageVendorType.OneDrive:
                    licenseValidationResponse.OneDriveLicenseResult =
                        storageLicenseValidation.StorageLicenseResult;
                    break;
                case StorageVendorType.Box:
                    licenseValidationResponse.BoxLicenseResult =
                        storageLicenseValidation.StorageLicenseResult;
                    break;
                case StorageVendorType.SmbCompatible:
                case StorageVendorType.DellIsilon:
                    licenseValidationResponse.SmbLicenseResult = storageLicenseValidation.StorageLicenseResult;
                    break;
                case StorageVendorType.AzureFiles:
                    licenseValidationResponse.AzureFilesLicenseResult =
                        storageLicenseValidation.StorageLicenseResult;
                    break;
                case StorageVendorType.AzureBlob:
                    licenseValidationResponse.AzureBlobLicenseResult =
                        storageLicenseValidation.StorageLicenseResult;
                    break;
                case StorageVendorType.AlibabaCloud:
                    licenseValidationResponse.AlibabaCloudLicenseResult =
                        storageLicenseValidation.StorageLicenseResult;
                    break;
                case StorageVendorType.GoogleCloud:
                    licenseValidationResponse.GoogleCloudLicenseResult =
                        storageLicenseValidation.StorageLicenseResult;
                    break;
                // A vendor type added to the enum must also be mapped here and in
                // GetStorageLicenseResult, otherwise Check throws for every license.
                default:
                    throw new ArgumentOutOfRangeException(nameof(storageLicenseValidation.StorageVendorType));
            }
        }

        return licenseValidationResponse;
    }

    /// <summary>
    /// Projects the vendor-wide user count that adding the given storage would produce. Example:
    /// the cached total for its vendor is 40; if the storage already exists the answer stays 40,
    /// otherwise its retriever reports 7 and the answer is 47.
    /// </summary>
    public async Task<CountUsersResponse> CountUsersInStorage(Storage storage,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (storage is null)
            throw new ArgumentNullException(nameof(storage));

        // Read before the existence check so both branches use the same cached total.
        var totalUsersCount = await GetTotalUsersCount(storage.StorageType.VendorType, cancellationToken)
            .ConfigureAwait(false);

        var storageQuery = _storageQueryFactory.Create(storage.StorageType.VendorType);
        var doesStorageAlreadyExist = await storageQuery
            .CheckStorageAlreadyExists(storage, cancellationToken)
            .ConfigureAwait(false);

        // An existing storage is already part of the cached total, so adding its users again would
        // count them twice. Only Box storages can match here; for other vendors the pass-through
        // query always answers false, so every storage is counted as new.
        if (doesStorageAlreadyExist)
        {
            return new CountUsersResponse
            {
                UsersCountOnNewStorage = totalUsersCount, Result = CountUsersResponse.Types.Result.Success,
            };
        }

        var userRetriever = _userRetrieverFactory.Create(storage);
        long users;
        try
        {
            users = await userRetriever.RetrieveUsersCount(cancellationToken).ConfigureAwait(false);
        }
        catch (UserRetrieverException)
        {
            return new CountUsersResponse
            {
                Result = CountUsersResponse.Types.Result.ErrorWhileFetchingUsersCount,
            };
        }

        var result = users + totalUsersCount;

        return new CountUsersResponse
        {
            UsersCountOnNewStorage = result, Result = CountUsersResponse.Types.Result.Success,
        };
    }

    private async Task<StorageLicenseValidation> GetStorageLicenseResult(ActivationLicense activationLicense,
        StorageVendorType storageVendorType, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // S3Compatible is held to the AmazonS3 limit and DellIsilon to the SMB limit, yet each
        // vendor is counted and compared on its own, so their users are not summed against that
        // shared limit.
        var licensedUsersCount = storageVendorType switch
        {
            StorageVendorType.AmazonS3 or StorageVendorType.S3Compatible => activationLicense.AmazonS3UserLimit,
            StorageVendorType.OneDrive => activationLicense.OneDriveUserLimit,
            StorageVendorType.Box => activationLicense.BoxUserLimit,
            StorageVendorType.SmbCompatible or StorageVendorType.DellIsilon => activationLicense.SmbUserLimit,
            StorageVendorType.AzureBlob => activationLicense.AzureBlobUserLimit,
            StorageVendorType.AlibabaCloud => activationLicense.AlibabaCloudUserLimit,
            StorageVendorType.GoogleCloud => activationLicense.GoogleCloudUserLimit,
            StorageVendorType.AzureFiles => activationLicense.AzureFilesUserLimit,
            _ => throw new ArgumentOutOfRangeException(nameof(storageVendorType))
        };

        long storageUsersCount;
        try
        {
            storageUsersCount = await GetTotalUsersCount(storageVendorType, cancellationToken).ConfigureAwait(false);
        }
        catch (UserRetrieverException e)
        {
            Log.Error(e, "An error occurred while getting total user count");

            // Removes this vendor's cached count so the next check recomputes it rather than
            // reading a stale value.
            await InvalidateCache(storageVendorType, cancellationToken).ConfigureAwait(false);

            // LicensedUsersCount is kept but StorageUsersCount is left unset, since no count was
            // obtained.
            return new StorageLicenseValidation
            {
                AreUsersFetchedSuccessfully = false,
                StorageVendorType = storageVendorType,
                StorageLicenseResult = new LicenseValidationResponse.Types.StorageLicenseResult
                {
                    LicensedUsersCount = licensedUsersCount,
                    IsValid = false,
                },
            };
        }

        // A limit of -1 means unlimited; otherwise the count may equal the limit. Example: limit
        // 10 with 10 users is valid, and with 11 users invalid.
        var isValid = licensedUsersCount == -1 || !(licensedUsersCount < storageUsersCount);

        return new StorageLicenseValidation
        {
            AreUsersFetchedSuccessfully = true,
            StorageVendorType = storageVendorType,
            StorageLicenseResult = new LicenseValidationResponse.Types.StorageLicenseResult
            {
                StorageUsersCount = storageUsersCount,
                LicensedUsersCount = licensedUsersCount,
                IsValid = isValid,
            },
        };
    }

    private async Task<long> GetTotalUsersCount(StorageVendorType storageVendorType,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The key is built from the enum name, and InvalidateCache builds the same key, so the two
        // must change together. The total is reused under a one-day sliding expiration and
        // computed only when the cache has no value.
        return await _cacheHashService
            .GetFromCacheOrComputeValue($"MDSS-Cache-Storage-Users-Count.{storageVendorType}",
                new CacheOptions
                {
                    ExpirationType = ExpirationType.Sliding,
                    ExpirationTimeSpan = TimeSpan.FromDays(1)
                }, SumUsersByStorageType(storageVendorType), cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Returns a delegate rather than a number so the storage scan runs only when the cache has no
    /// value.
    /// </summary>
    private Func<CancellationToken, Task<long>> SumUsersByStorageType(StorageVendorType storageVendorType)
    {
        return async ct =>
        {
            var storages = await _storageProvider.GetAllByVendorType(storageVendorType, ct).ConfigureAwait(false);

            // The vendor's custom query drops duplicate storages first, so identical Box entries
            // are counted once; CountStorageUsers then runs for each remaining storage through
            // WhenAllThrottled with a limit of 5.
            var storagesUsersCountList = await _storageQueryFactory.Create(storageVendorType)
                .GetDistinctStorages(storages.ToList()).WhenAllThrottled(
                    async storage => { return await CountStorageUsers(storage, ct).ConfigureAwait(false); },
                    5, ct).ConfigureAwait(false);

            // An empty storage list gives a total of 0.
            return storagesUsersCountList.Sum();
        };
    }

    public async Task InvalidateCache(StorageVendorType? storageVendorType = null,
        CancellationToken cancellationToken = default)
    {
        // With null, the counts of all vendor types are removed; otherwise only the given one is
        // removed.
        var storageVendorTypes =
            storageVendorType is not null
                ? new[] { storageVendorType.Value }
                : Enum.GetValues(typeof(StorageVendorType));

        // The two branches share only the type Array, so type is object here; interpolating the
        // boxed enum still yields its name, matching the keys from GetTotalUsersCount.
        foreach (var type in storageVendorTypes)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await _cacheHashService.RemoveCacheItem($"MDSS-Cache-Storage-Users-Count.{type}", cancellationToken)
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Logs the failing storage's Id, then rethrows the same exception unchanged for the callers
    /// above.
    /// </summary>
    private async Task<long> CountStorageUsers(Storage storage, CancellationToken ct)
    {
        try
        {
            var usersCount = await _userRetrieverFactory.Create(storage).RetrieveUsersCount(ct).ConfigureAwait(false);
            return usersCount;
        }
        catch (Exception e)
        {
            Log.Error(e, "Error occurred during counting users of storage {storage.Id}",
                storage.Id);
            throw;
        }
    }
}
