/*
 * Serializable filter that narrows scan instances to an optional scan pool id.
 */
using System.ComponentModel.DataAnnotations;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service
{
    [System.Serializable]
    internal sealed class MultipleScanInstancesFilter
    {
        public string? ScanPoolId { get; set; }
    }
}
