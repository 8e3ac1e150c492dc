/*
 * Builds an update that replaces a storage's whole ScanConfig subdocument with the given value.
 */
using MongoDB.Driver;
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer
{
    public static class StorageUpdateDefinitions
    {
        public static UpdateDefinition<Storage> ScanConfig(ScanConfig scanConfig)
        {
            return Builders<Storage>.Update.Set(e => e.ScanConfig, scanConfig);
        }
    }
}
