/*
 * Event-bus message describing a discovered object: its id, download information, target core pool
 * and retry count. Other events embed it to carry the same object through later stages.
 */
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.common;
using System;
using System.Runtime.Serialization;

namespace jalridex.mdcs.scanning
{
    [DataContract]
    public sealed class ObjectDiscoveredEvent : EventBusInternalMessage
    {
        /// <summary>
        /// A null id, download information or pool id is rejected here. RetryCount is not
        /// range-checked, and the public setters bypass all of these checks.
        /// </summary>
        public ObjectDiscoveredEvent(string objectId, DownloadObjectInformation downloadObjectInformation, string corePoolId, int retryCount)
        {
            ObjectId = objectId ?? throw new ArgumentNullException(nameof(objectId));
            DownloadObjectInformation = downloadObjectInformation ?? throw new ArgumentNullException(nameof(downloadObjectInformation));
            CorePoolId = corePoolId ?? throw new ArgumentNullException(nameof(corePoolId));
            RetryCount = retryCount;
        }

        [DataMember(Name = "ObjectId")]
        public string ObjectId { get; set; }

        [DataMember(Name = "DownloadObjectInformation")]
        public DownloadObjectInformation DownloadObjectInformation { get; set; }

        [DataMember(Name = "RetryCount")]
        public int RetryCount { get; set; }

        [DataMember(Name = "CorePoolId")]
        public string CorePoolId { get; set; }
    }
}
