using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Event that can trigger stable chart data calculation on one of the worker nodes
    /// </summary>
    public sealed class ComputeChartDataApiEvent : EventBusInternalMessage
    {
        /// <summary>
        /// Unique identifier for the storage that its chart data will be recalculated. 
        /// </summary>
        [DataMember(Name= "StorageId")]
        public string StorageId { get; set; }
    }
}
