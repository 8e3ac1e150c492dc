/*
 * Base of every older-format storage entry; the upgrade copies Id and Name and rebuilds
 * ScanConfig.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public class StorageImportRequestLegacy217
    {
        [DataMember]
        public string Id { get; init; }

        [DataMember]
        public string Name { get; init; }

        /// <summary>
        /// Defaults to a new instance when the JSON omits it.
        /// </summary>
        [DataMember]
        public ScanConfigLegacy217 ScanConfig { get; init; } = new();
    }
}
