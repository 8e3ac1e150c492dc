/*
 * Paging and sorting input for listing one scan's files: start index, count, order and an optional
 * custom filter.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.models
{
    public sealed class FileEnumerationFilter
    {
        public string ScanId { get; set; }
        public int StartIndex { get; set; }
        public int Count { get; set; }
        public SortingOrder SortingOrder { get; set; }
        public CustomFileFilter CustomFileFilter { get; set; }
    }
}
