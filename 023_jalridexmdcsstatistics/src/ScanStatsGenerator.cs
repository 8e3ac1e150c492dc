/*
 * Builds statistics for a scan by paging through its files in blocks of 1000, summing DLP hit
 * counts and malware and vulnerability flags into per-category totals, and gathering the owners of
 * blocked files when the storage supports users. GenerateScanStats then looks up the previous
 * completed scan on the same storage and computes the same totals for it. It fills each
 * percentage-increase field by comparing the old total with the new one. Both paging loops read
 * the total file count first, then request ascending pages until the offset reaches that count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.statistics;

public sealed class ScanStatsGenerator : IScanStatsGenerator
{
    private readonly IFileProvider _fileProvider;
    private readonly IScanProvider _scanProvider;
    private readonly IStorageProvider _storageProvider;

    /// <summary>
    /// Page size for both file loops; with 2500 files the offsets are 0, 1000 and 2000, so three
    /// page requests are made.
    /// </summary>
    private const int FilePageCount = 1000;

    public ScanStatsGenerator(IFileProvider fileProvider, IScanProvider scanProvider, IStorageProvider storageProvider)
    {
        // Null providers are rejected here, so a missing dependency fails at construction rather
        // than partway through a scan.
        _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
        _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
    }

    public async Task<ScanStats> GenerateScanStats(
        Scan scan,
        CancellationToken cancellationToken = new CancellationToken())
    {
        // The current scan's totals come first; the percentage fields on this same object are
        // filled in below.
        var reportStats = await GetComplianceViolationsAndSecurityAlertsCount(scan, cancellationToken).ConfigureAwait(false);

        var previousCompletedScanForStorage = await _scanProvider
                                                    .GetPreviouslyCompletedScan(scan.StorageId, scan.Id, cancellationToken)
                                                    .ConfigureAwait(false);
        // With no earlier completed scan on this storage there is no baseline, so any nonzero
        // count is reported as a 100% increase and a zero count as 0.
        if (previousCompletedScanForStorage is null)
        {
            reportStats.PciDssComplianceViolationsPercentageIncrease = reportStats.PciDssComplianceViolationsCount > 0 ? 100 : 0;
            reportStats.HipaaComplianceViolationsPercentageIncrease = reportStats.HipaaComplianceViolationsCount > 0 ? 100 : 0;
            reportStats.GdprComplianceViolationsPercentageIncrease = reportStats.GdprComplianceViolationsCount > 0 ? 100 : 0;
            reportStats.MalwareSecurityAlertsPercentageIncrease = reportStats.MalwareSecurityAlertsCount > 0 ? 100 : 0;
            reportStats.VulnerabilitiesSecurityAlertsPercentageIncrease = reportStats.VulnerabilitiesSecurityAlertsCount > 0 ? 100 : 0;
            reportStats.PiiSecurityAlertsPercentageIncrease = reportStats.PiiSecurityAlertsCount > 0 ? 100 : 0;
            return reportStats;
        }

        // The previous scan goes through the same counting path, so both sides of every comparison
        // follow identical rules.
        var previousCompletedScanForStorageStats = await GetComplianceViolationsAndSecurityAlertsCount(previousCompletedScanForStorage, cancellationToken)
                                                        .ConfigureAwait(false);

        // Each increase treats the previous scan's count as the start and the current scan's count
        // as the end, per category.
        reportStats.PciDssComplianceViolationsPercentageIncrease = CalculatePercentageIncrease(previousCompletedScanForStorageStats.PciDssComplianceViolationsCount,
            reportStats.PciDssComplianceViolationsCount);
        reportStats.HipaaComplianceViolationsPercentageIncrease = CalculatePercentageIncrease(previousCompletedScanForStorageStats.HipaaComplianceViolationsCount,
            reportStats.HipaaComplianceViolationsCount);
        reportStats.GdprComplianceViolationsPercentageIncrease = CalculatePercentageIncrease(previousCompletedScanForStorageStats.GdprComplianceViolationsCount,
            reportStats.GdprComplianceViolationsCount);
        reportStats.MalwareSecurityAlertsPercentageIncrease = CalculatePercentageIncrease(previousCompletedScanForStorageStats.MalwareSecurityAlertsCount,
            reportStats.MalwareSecurityAlertsCount);
        reportStats.VulnerabilitiesSecurityAlertsPercentageIncrease =
            CalculatePercentageIncrease(previousCompletedScanForStorageStats.VulnerabilitiesSecurityAlertsCount,
                reportStats.VulnerabilitiesSecurityAlertsCount);
        reportStats.PiiSecurityAlertsPercentageIncrease = CalculatePercentageIncrease(previousCompletedScanForStorageStats.PiiSecurityAlertsCount,
            reportStats.PiiSecurityAlertsCount);

        return reportStats;
    }

    private async Task<ScanStats> GetComplianceViolationsAndSecurityAlertsCount(Scan scan,
        CancellationToken cancellationToken)
    {
        // Checked before the count query, so a cancelled call makes no provider request.
        cancellationToken.ThrowIfCancellationRequested();

        // The total is read once and bounds the loop, so pages past this count are never
        // requested.
        var totalFileCount = await _fileProvider.GetTotalFilesCount(scan.Id, null, cancellationToken)
                                .ConfigureAwait(false);

        var reportStats = new ScanStats();

        // With zero files the loop body never runs and every count stays at its default.
        for (var offset = 0; offset < totalFileCount; offset += FilePageCount)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var fileEnumerationFilter = new FileEnumerationFilter
            {
                ScanId = scan.Id,
                StartIndex = offset,
                Count = FilePageCount,
                SortingOrder = SortingOrder.Ascending
            };
            // The page is materialized with ToList because it is enumerated six times below.
            var files = (await _fileProvider.GetAllPagedFilteredAndSorted(fileEnumerationFilter, cancellationToken)
                .ConfigureAwait(false)).ToList();

            reportStats.PciDssComplianceViolationsCount += GetPciDssComplianceViolationsCount(files);
            reportStats.HipaaComplianceViolationsCount += GetHipaaComplianceViolationsCount(files);
            reportStats.GdprComplianceViolationsCount += GetGdprComplianceViolationsCount(files);
            // Malware and vulnerability totals count flagged files, one per file, while the other
            // categories sum hit counts; a file without a ScanResult adds 0.
            reportStats.MalwareSecurityAlertsCount += files.Sum(e => (e.ScanResult?.HasMaliciousContent() ?? false) ? 1 : 0);
            reportStats.VulnerabilitiesSecurityAlertsCount += files.Sum(e => (e.ScanResult?.HasVulnerabilities() ?? false) ? 1 : 0);
            reportStats.PiiSecurityAlertsCount += GetPiiComplianceViolationsCount(files);
        }

        // High-risk accounts are gathered in a separate second pass over the same pages.
        reportStats.HighRiskAccounts = await GenerateHighRiskAccountsStats(scan, cancellationToken).ConfigureAwait(false);

        return reportStats;
    }

    private static long GetPciDssComplianceViolationsCount(IEnumerable<File> files)
    {
        // A file with no ScanResult adds 0 through the null-conditional and default.
        return files.Sum(e => e.ScanResult?.GetCcnDlpHitsCount() ?? default);
    }

    private static long GetHipaaComplianceViolationsCount(IEnumerable<File> files)
    {
        // The HIPAA total is the shared regex-hit total from GetViolationsCount plus that file's
        // SSN hits.
        return files.Sum(e => GetViolationsCount(e) + (e.ScanResult?.GetSsnDlpHitsCount() ?? default));
    }

    private static long GetGdprComplianceViolationsCount(IEnumerable<File> files)
    {
        // The GDPR total is exactly the shared regex-hit total, with nothing added.
        return files.Sum(GetViolationsCount);
    }

    private static long GetViolationsCount(File e)
    {
        // Sums hits for nine named regex patterns; this method feeds both the HIPAA and GDPR
        // totals, so editing the list changes both.
        return (e.ScanResult?.GetRegexDlpHitsCount("Full name") ?? default) +
               (e.ScanResult?.GetRegexDlpHitsCount("U.S. Address") ?? default) +
               (e.ScanResult?.GetRegexDlpHitsCount("Date of Birth") ?? default) +
               (e.ScanResult?.GetRegexDlpHitsCount("Date of Birth DD/MM") ?? default) +
               (e.ScanResult?.GetRegexDlpHitsCount("Date of Birth MM/DD") ?? default) +
               (e.ScanResult?.GetRegexDlpHitsCount("U.S. Phone Number") ?? default) +
               (e.ScanResult?.GetRegexDlpHitsCount("Email") ?? default) +
               (e.ScanResult?.GetRegexDlpHitsCount("U.S. Bank Account number") ?? default) +
               (e.ScanResult?.GetRegexDlpHitsCount("U.S. Passport number") ?? default);
    }

    private static long GetPiiComplianceViolationsCount(IEnumerable<File> files)
    {
        // The PII total sums four of the regex patterns used above plus SSN hits, per file.
        return files.Sum(e => (e.ScanResult?.GetRegexDlpHitsCount("Full name") ?? default) +
                              (e.ScanResult?.GetRegexDlpHitsCount("U.S. Bank Account number") ?? default) +
                              (e.ScanResult?.GetRegexDlpHitsCount("U.S. Passport number") ?? default) +
                              (e.ScanResult?.GetRegexDlpHitsCount("Email") ?? default) +
                              (e.ScanResult?.GetSsnDlpHitsCount() ?? default));
    }

    private static long CalculatePercentageIncrease(long startingValue, long endValue)
    {
        // Equal values, including both zero, give 0 before any division can happen.
        if (startingValue == endValue)
        {
            return 0;
        }

        // Growth from zero has no finite ratio, so it is reported as 100; for example, 0 to 7
        // gives 100.
        if (startingValue == 0)
        {
            return 100;
        }

        // A drop to zero gives -100, which matches what the formula would yield.
        if (endValue == 0)
        {
            return -100;
        }

        // The cast truncates toward zero: 3 to 4 gives 33.33 and returns 33, 3 to 1 gives -66.67
        // and returns -66, and 4 to 10 gives 150.
        return (long)((double)(endValue - startingValue) / startingValue * 100);
    }

    private async Task<IEnumerable<HighRiskAccount>> GenerateHighRiskAccountsStats(Scan scan, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The storage's vendor type decides whether accounts are tracked at all; when it does not
        // support users, an empty list is returned.
        var storage = await _storageProvider.GetById(scan.StorageId, cancellationToken).ConfigureAwait(false);
        if (!storage.StorageType.VendorType.DoesStorageSupportUsers())
        {
            return new List<HighRiskAccount>();
        }

        var totalFileCount = await _fileProvider.GetTotalFilesCount(scan.Id, null, cancellationToken)
                                .ConfigureAwait(false);

        // Keyed by the owner's UserId, so several blocked files from one owner merge into a single
        // entry.
        var highRiskAccounts = new Dictionary<string, HighRiskAccount>();

        for (var offset = 0; offset < totalFileCount; offset += FilePageCount)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var fileEnumerationFilter = new FileEnumerationFilter
            {
                ScanId = scan.Id,
                StartIndex = offset,
                Count = FilePageCount,
                SortingOrder = SortingOrder.Ascending
            };

            var files = (await _fileProvider.GetAllPagedFilteredAndSorted(fileEnumerationFilter, cancellationToken)
                .ConfigureAwait(false));
            // Only files accepted by FileIsBlocked count toward an owner's total.
            foreach (var file in files.Where(FileIsBlocked))
            {
                // The owner fields are copied into an ObjectOwner to get its GetNiceName display
                // name; files without an owner yield null and are skipped.
                var objectOwner = file.FileOwner is { } owner
                    ? new ObjectOwner { UserId = owner.UserId, FullName = owner.FullName, UserName = owner.UserName, EmailAddress = owner.EmailAddress }
                    : null;
                if (objectOwner != null)
                {
                    // A user's first blocked file creates the entry with a count of 1 and later
                    // files increment it, so three blocked files from one user give
                    // BlockedFilesCount 3.
                    if (highRiskAccounts.ContainsKey(objectOwner.UserId))
                    {
                        highRiskAccounts[objectOwner.UserId].BlockedFilesCount++;
                    }
                    else
                    {
                        highRiskAccounts.Add(objectOwner.UserId,
                            new HighRiskAccount
                            {
                                Id = objectOwner.UserId, BlockedFilesCount = 1, DisplayName = objectOwner.GetNiceName()
                            });
                    }
                }
            }
        }

        // No ordering is applied to the returned accounts.
        return highRiskAccounts.Values;
    }

    private static bool FileIsBlocked(File file)
    {
        // Here a file counts as blocked when its scan result reports that it is blocked or has
        // vulnerabilities.
        return file.ScanResult.IsBlockedOrHasVulnerabilities();
    }
}
