/*
 * Compares two storage configurations by parsing both Source strings as JSON and testing
 * structural equality, so whitespace and formatting differences are ignored.
 */
using jalridex.mdss.core.infrastructure;
using System.Text.Json.Nodes;

namespace jalridex.mdss.ocm
{
    public static class StorageInformationEqualityHelper
    {
        public static bool AreStoragesDifferent(NewStorage current, StorageVPackDto updated)
        {
            var currentJson = JsonNode.Parse(current.Source);
            var updatedJson = JsonNode.Parse(updated.Source);

            return !JsonNode.DeepEquals(currentJson, updatedJson);
        }
    }
}
