/*
 * Carries optional previous and next scan ids, either of which may be null.
 */
namespace jalridex.mdcs.data.layer;

public sealed class ScanSequenceResult
{
    public string? PreviousScanId { get; internal init; }

    public string? NextScanId { get; internal init; }
}
