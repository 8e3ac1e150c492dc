/*
 * Holds immutable paging and sorting options for enumerating storages, with an optional custom
 * filter and optional allowed storage IDs. Unlike GetStorageByFiltersRequest, the custom filter
 * here may be null.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.storages.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Filters")]
    public sealed class StorageEnumerationFilter
    {
        public required int StartIndex { get; init; }

        public required int Count { get; init; }

        public required SortingOrderDto SortingOrder { get; init; }

        public CustomStorageFilter? CustomStorageFilter { get; init; }

        public IEnumerable<string>? AllowedStorageIds { get; init; }
    }
}
