/*
 * Decides whether a discovered file should go on to processing by skipping repeat sightings of the
 * same file within a debounce window. Only full scans are checked; every other scan type passes at
 * once. The cache key hashes the file's location together with the scan id, so the same file in
 * two scans has separate entries. The location is the file's name or its path, depending on an
 * experimental environment flag. The cached value is the last modification time that passed,
 * stored with a one-hour time expiry.
 */
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.service;

internal class FileProcessedValidationService : IFileProcessedValidationService
{
    private readonly ICacheHashService _cacheHashService;

    public FileProcessedValidationService(ICacheServiceFactory cacheServiceFactory)
    {
        _cacheHashService = cacheServiceFactory.CreateHashService();
    }

    private static string CreateFileDebounceCheckerHash(ObjectInformation objectInformation)
    {
        return ObjectIdentityHashingHelper.CreateHash(
        [
            GetFileReferenceLocation(objectInformation),
            objectInformation.ScanId
        ]);
    }

    private static string GetFileReferenceLocation(ObjectInformation objectInformation)
    {
        return EnvironmentVariable.ExperimentalMetadataHashLookupScanning
            ? objectInformation.Name
            : objectInformation.Path;
    }

    public async Task<bool> ValidateFileProcessed(ScanDto scan, ObjectInformation objectInformation, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Short-circuits so that non-full scans return true without reading or writing the cache.
        return scan.ScanType != ScanType.Full || await CheckFileBeingEdited(objectInformation, cancellationToken);
    }

    private async Task<bool> CheckFileBeingEdited(ObjectInformation objectInformation, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var debounceValue = EnvironmentVariable.FileDiscoveryDebounce;
        // The debounce is measured in seconds, since it is compared with TotalSeconds below; zero
        // disables the check.
        if (debounceValue == 0)
        {
            return true; // Debounce is disabled
        }

        var hash = CreateFileDebounceCheckerHash(objectInformation);
        var fileLastModificationTime = await _cacheHashService.Get<DateTime?>(hash, cancellationToken);

        // Not in cache, it's the first time we're seeing it so it's not 'being edited'
        if (fileLastModificationTime == null)
        {
            await _cacheHashService.Set(hash, objectInformation.LastModified, new CacheOptions
            {
                ExpirationType = ExpirationType.Time,
                ExpirationTimeSpan = TimeSpan.FromHours(1)
            }, cancellationToken);
            return true;
        }

        // If the time stamp is within X seconds from the cached one, it's not processed
        var timeDelta = objectInformation.LastModified.ToUniversalTime() - fileLastModificationTime.Value.ToUniversalTime();
        if (timeDelta.TotalSeconds <= debounceValue)
        {
            Serilog.Log.Information("File discovery was skipped because it was already discovered within the debounce interval");
            return false;
        }

        // Only a passing file refreshes the stored time and restarts its one-hour expiry.
        await _cacheHashService.Set(hash, objectInformation.LastModified, new CacheOptions
        {
            ExpirationType = ExpirationType.Time,
            ExpirationTimeSpan = TimeSpan.FromHours(1)
        }, cancellationToken);

        return true;
    }
}
