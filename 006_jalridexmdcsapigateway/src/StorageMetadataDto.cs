/*
 * Reports four 64-bit counters for storage activity: files processed, threats detected,
 * vulnerabilities, and DLP events.
 */
using System.Runtime.Serialization;

using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class StorageMetadataDto
    {
        [DataMember]
        public long FilesProcessed { get; set; }

        [DataMember]
        public long ThreatsDetected { get; set; }

        [DataMember]
        public long Vulnerabilities { get; set; }

        [DataMember]
        public long DlpEvents { get; set; }
    }
}
