/*
 * Holds the scan type and scan state criteria for a scan sequence query, stored as given with
 * nulls included and readable only inside this assembly.
 */
using System.Collections.Generic;

namespace jalridex.mdcs.data.layer
{
    public sealed class ScanSequenceFilter
    {
        internal IEnumerable<ScanTypeFilter> TypesFilter { get; }
        internal IEnumerable<ScanStateFilter> StatesFilter { get; }
        
        public ScanSequenceFilter(IEnumerable<ScanTypeFilter> scanTypesFilter, IEnumerable<ScanStateFilter> scanStatesFilter)
        {
            TypesFilter = scanTypesFilter;
            StatesFilter = scanStatesFilter;

        }
    }
}
