namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Contains the filters to use when looking for the scans which sequentially precede and
/// follow another scan using <see cref="IScanService.GetAdjacentScanIdsByHashSignatureAndTag"/>
/// </summary>
public sealed class ScanSequenceFilter
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ScanSequenceFilter"/> class.
    /// </summary>
    public ScanSequenceFilter(
        IEnumerable<ScanTypeFilter> scanTypesFilter,
        IEnumerable<ScanStateFilter> scanStatesFilter)
    {
        // The filter sequences are kept by reference and only exposed inside this assembly.
        TypesFilter = scanTypesFilter;
        StatesFilter = scanStatesFilter;
    }

    /// <summary>
    /// The type of scan to look for
    /// </summary>
    internal IEnumerable<ScanTypeFilter> TypesFilter { get; }

    /// <summary>
    /// The state of the scans to look for
    /// </summary>
    internal IEnumerable<ScanStateFilter> StatesFilter { get; }
}
