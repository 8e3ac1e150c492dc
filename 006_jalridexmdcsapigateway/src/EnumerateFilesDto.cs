/*
 * Describes one page of a scan's file listing: the entries, the total count and the count left
 * after filtering. It also holds the internal parameters that pick the page, its sort order and
 * its filter.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class EnumerateFilesDto : RestResponse
    {
        /// <summary>
        /// Hides the base ResultType. Being internal and without DataMember, it is not serialized;
        /// it reports a missing scan or storage.
        /// </summary>
        internal new enum ResultType
        {
            Success,
            ScanNotFound,
            StorageNotFound
        }

        internal new ResultType Result { get; init; }

        [DataMember] public IEnumerable<FileDto> Entries { get; set; }
        [DataMember] public long TotalCount { get; set; }
        [DataMember] public long FilterCount { get; set; }
    }

    public sealed class EnumerateFilesParameters : RestResponse
    {
        /// <summary>
        /// These members are internal init-only properties, so only gateway code sets them when it
        /// builds the query.
        /// </summary>
        internal string ScanId { get; init; }
        internal int StartIndex { get; init; }
        internal int Count { get; init; }
        internal common.SortingOrder SortingOrder { get; init; }
        internal CustomFileFilter CustomFileFilter { get; init; }
    }
}
