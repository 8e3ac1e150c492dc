/*
 * One account listed as high risk: its id, display name and the number of its blocked files.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class HighRiskAccountDto
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public long BlockedFilesCount { get; set; }
    }
}
