/*
 * Bundles the inputs of a scans report query into three parts: match criteria, sort direction and
 * paging. The public ScansReportFilter takes raw optional values and builds all three internal
 * parts in its constructor, so other code in the assembly reads them only through internal
 * properties. Missing sort and paging values fall back to defaults, while the match criteria are
 * stored exactly as given, nulls included.
 */
using System;
using System.Collections.Generic;

namespace jalridex.mdcs.data.layer
{
    public sealed class ScansReportFilter
    {
        internal ScansReportFilterDefinition FilterDefinition { get; }
        internal ScansReportSortDefinition SortDefinition { get; }
        internal ScansReportPagination Pagination { get; }

        public ScansReportFilter(string storageId, string name, IEnumerable<ScanTypeFilter> scanTypesFilter,
            IEnumerable<ScanStateFilter> scanStatesFilter, DateTime? startDate, DateTime? endDate, 
            SortDirectionFilter? sortDirectionFilter, int? startIndex, int? count)
        {
            FilterDefinition = new ScansReportFilterDefinition(storageId, name, scanTypesFilter, scanStatesFilter, startDate, endDate);
            SortDefinition = new ScansReportSortDefinition(sortDirectionFilter);
            Pagination = new ScansReportPagination(startIndex, count);
        }

        /// <summary>
        /// A Count of zero, whether from null or an explicit 0, means no paging, and so does a
        /// negative count. Example: count null gives Count 0, which returns false.
        /// </summary>
        public bool IsReportPaginated() => Pagination.Count > 0;
    }

    internal sealed class ScansReportFilterDefinition
    {
        internal string StorageId { get; }
        internal string Name { get; }
        internal IEnumerable<ScanTypeFilter> TypesFilter { get; }
        internal IEnumerable<ScanStateFilter> StatesFilter { get; }
        internal DateTime? StartDate { get; }
        internal DateTime? EndDate { get; } 
        
        public ScansReportFilterDefinition(string storageId, string name, IEnumerable<ScanTypeFilter> scanTypesFilter, 
            IEnumerable<ScanStateFilter> scanStatesFilter, DateTime? startDate, DateTime? endDate)
        {
            StorageId = storageId;
            Name = name;
            TypesFilter = scanTypesFilter;
            StatesFilter = scanStatesFilter;
            StartDate = startDate;
            EndDate = endDate;
        }
    }

    internal sealed class ScansReportSortDefinition
    {
        internal SortDirectionFilter SortDirectionFilter { get; }
        
        public ScansReportSortDefinition(SortDirectionFilter? sortDirectionFilter)
        {
            // A null direction becomes the enum's default value, its zero member.
            SortDirectionFilter = sortDirectionFilter.GetValueOrDefault();
        }
    }
    
    internal sealed class ScansReportPagination
    {
        internal int StartIndex { get; }
        internal int Count { get; }
        
        public ScansReportPagination(int? startIndex, int? count)
        {
            // A null start index becomes 0. Neither value is range-checked, so negative numbers
            // pass through unchanged.
            StartIndex = startIndex ?? 0;
            Count = count ?? 0;
        }
    }
}
