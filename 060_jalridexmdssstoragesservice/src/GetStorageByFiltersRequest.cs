/*
 * Bundles paging, sorting and a custom filter for a storage query, plus an optional list of
 * allowed storage IDs set after construction.
 */
using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.storages.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Filters")]
    public class GetStorageByFiltersRequest
    {
        public GetStorageByFiltersRequest(int startIndex, int count, SortingOrderDto sortingOrder, CustomStorageFilter customStorageFilter)
        {
            StartIndex = startIndex;
            Count = count;
            // A null filter throws ArgumentNullException here, so a new request starts with a
            // non-null CustomStorageFilter; the public setter can still replace it later.
            CustomStorageFilter = customStorageFilter ?? throw new ArgumentNullException(nameof(customStorageFilter));
            SortingOrder = sortingOrder;
        }

        public int StartIndex { get; set; }

        public int Count { get; set; }

        public CustomStorageFilter CustomStorageFilter { get; set; }

        public SortingOrderDto SortingOrder { get; set; }

        public IEnumerable<string>? AllowedStorageIds { get; set; }
    }
}
