/*
 * Defines two parallel sets of per-category file counts. ScanFilesDistribution holds them for one
 * record, and ScanFilesDistributionSum holds totals with the same thirteen categories under a Sum
 * suffix. DailyScanStatsProjection nests the first and SumDailyScanStatsDataProjection nests the
 * second. All properties are nullable with public setters, so a distribution can be filled in or
 * adjusted after construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.database.common;

public class ScanFilesDistribution
{
    /// <summary>
    /// Null means no value was supplied for the category; Empty is the way to start from zeros
    /// instead.
    /// </summary>
    public Int64? ArchivesFilesCount { get; set; }
    public Int64? ApplicationFilesCount { get; set; }
    public Int64? DocumentsFilesCount { get; set; }
    public Int64? DocumentsEncryptedFilesCount { get; set; }
    public Int64? ExecutablesFilesCount { get; set; }
    public Int64? GraphicalFilesCount { get; set; }
    public Int64? DiskImageFilesCount { get; set; }
    public Int64? AudioVideoFilesCount { get; set; }
    public Int64? OpenSSlEncryptedFilesCount { get; set; }
    public Int64? PdfFilesCount { get; set; }
    public Int64? TextFilesCount { get; set; }
    public Int64? MailFilesCount { get; set; }
    public Int64? OtherFilesCount { get; set; }

    /// <summary>
    /// Builds a fresh object on every access, so mutating the returned value through its setters
    /// never affects another caller's copy.
    /// </summary>
    public static ScanFilesDistribution Empty => new ScanFilesDistribution()
    {
        ArchivesFilesCount = 0,
        ApplicationFilesCount = 0,
        DocumentsFilesCount = 0,
        DocumentsEncryptedFilesCount = 0,
        ExecutablesFilesCount = 0,
        GraphicalFilesCount = 0,
        DiskImageFilesCount = 0,
        AudioVideoFilesCount = 0,
        OpenSSlEncryptedFilesCount = 0,
        PdfFilesCount = 0,
        TextFilesCount = 0,
        MailFilesCount = 0,
        OtherFilesCount = 0
    };
}

/// <summary>
/// Mirrors ScanFilesDistribution property for property; a category added to one needs a matching
/// entry in the other and in both Empty initializers.
/// </summary>
public class ScanFilesDistributionSum
{
    public Int64? ArchivesFilesCountSum { get; set; }
    public Int64? ApplicationFilesCountSum { get; set; }
    public Int64? DocumentsFilesCountSum { get; set; }
    public Int64? DocumentsEncryptedFilesCountSum { get; set; }
    public Int64? ExecutablesFilesCountSum { get; set; }
    public Int64? GraphicalFilesCountSum { get; set; }
    public Int64? DiskImageFilesCountSum { get; set; }
    public Int64? AudioVideoFilesCountSum { get; set; }
    public Int64? OpenSSlEncryptedFilesCountSum { get; set; }
    public Int64? PdfFilesCountSum { get; set; }
    public Int64? TextFilesCountSum { get; set; }
    public Int64? MailFilesCountSum { get; set; }
    public Int64? OtherFilesCountSum { get; set; }

    /// <summary>
    /// Also returns a new object per access; SumDailyScanStatsDataProjection uses it as the default
    /// for its distribution.
    /// </summary>
    public static ScanFilesDistributionSum Empty => new ScanFilesDistributionSum()
    {
        ArchivesFilesCountSum = 0,
        ApplicationFilesCountSum = 0,
        DocumentsFilesCountSum = 0,
        DocumentsEncryptedFilesCountSum = 0,
        ExecutablesFilesCountSum = 0,
        GraphicalFilesCountSum = 0,
        DiskImageFilesCountSum = 0,
        AudioVideoFilesCountSum = 0,
        OpenSSlEncryptedFilesCountSum = 0,
        PdfFilesCountSum = 0,
        TextFilesCountSum = 0,
        MailFilesCountSum = 0,
        OtherFilesCountSum = 0
    };
}
