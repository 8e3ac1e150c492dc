/*
 * Serializable shapes for scan instances. They cover a single-instance filter by id, an import
 * record tying an instance to its pool with URL, type, optional API key and timeout, and an update
 * where every field is optional.
 */
using System.ComponentModel.DataAnnotations;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service
{
    [System.Serializable]
    public sealed class SingleScanInstanceFilter
    {
        public string? ScanInstanceId { get; set; }
    }

    [System.Serializable]
    internal sealed class ImportScanInstanceDto
    {
        public required string Id { get; set; }
        public required string ScanPoolId { get; set; }
        public required string Url { get; set; }
        [EnumDataType(typeof(ScanInstanceTypeDto))]
        public required ScanInstanceTypeDto ScanInstanceType { get; set; }
        public string? ApiKey { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    [System.Serializable]
    internal sealed class UpdateScanInstanceDto
    {
        public string? Url { get; set; }
        public string? ApiKey { get; set; }
        /// <summary>
        /// Nullable here, unlike the import record's Timeout, so an update can leave the timeout
        /// unset.
        /// </summary>
        public TimeSpan? Timeout { get; set; }
    }
}
