/*
 * Serializable data shapes for scan pools. They cover a lookup filter by id or type, an import
 * record with required id, name and type, and an update carrying only an optional new name.
 */
using System.ComponentModel.DataAnnotations;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service
{
    [System.Serializable]
    internal sealed class SingleScanPoolFilter
    {
        public string? ScanPoolId { get; set; }

        public ScanInstanceTypeDto? ScanPoolType { get; set; }
    }

    [System.Serializable]
    internal sealed class ImportScanPoolDto
    {
        public required string Id { get; set; }
        public required string Name { get; set; }
        /// <summary>
        /// EnumDataType validation rejects numeric values that are not defined members of the enum.
        /// </summary>
        [EnumDataType(typeof(ScanInstanceTypeDto))]
        public required ScanInstanceTypeDto ScanPoolType { get; set; }
        public bool IsDefault { get; set; }
    }

    [System.Serializable]
    internal sealed class UpdateScanPoolDto
    {
        public string? Name { get; set; }
    }
}
