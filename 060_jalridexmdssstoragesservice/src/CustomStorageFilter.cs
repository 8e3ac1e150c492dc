/*
 * Holds optional search text plus numeric type and status codes used to filter a storage listing.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Filters")]
    public class CustomStorageFilter
    {
        public string? SearchFilter { get; set; }

        public int? TypeFilter { get; set; }

        public int? StatusFilter { get; set; }
    }
}
