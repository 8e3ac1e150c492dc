/*
 * Event-bus message carrying a ScanId; the constructor rejects a null id, but the public setter
 * does not.
 */
using jalridex.mdss.eventbus.common;
using System;
using System.Runtime.Serialization;

namespace jalridex.mdcs.scanning
{
    [DataContract]
    public sealed class GenerateScanStatisticsEvent : EventBusInternalMessage
    {
        public GenerateScanStatisticsEvent(string scanId)
        {
            ScanId = scanId ?? throw new ArgumentNullException(nameof(scanId));
        }

        [DataMember]
        public string ScanId { get; set; }
    }
}
