/*
 * Base for every 214 storage entry: Id, Name and scan settings, with ScanConfig starting as an
 * empty instance when JSON omits it.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public class StorageImportRequestLegacy214
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public ScanConfigLegacy214 ScanConfig { get; set; } = new ScanConfigLegacy214();
    }
}
