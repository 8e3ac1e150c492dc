namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Contains the IDs of the scans which sequentially precede and follow the subject scan
/// </summary>
public sealed class ScanSequenceResult
{
    /// <summary>
    /// The ID of the scan which sequentially precedes the subject scan.
    /// This is <see langword="null" /> if there is no scan which precedes the subject scan.
    /// </summary>
    public string? PreviousScanId { get; internal init; }

    /// <summary>
    /// The ID of the scan which sequentially follows the subject scan.
    /// This is <see langword="null" /> if there is no scan which follows the subject scan.
    /// </summary>
    public string? NextScanId { get; internal init; }
}
