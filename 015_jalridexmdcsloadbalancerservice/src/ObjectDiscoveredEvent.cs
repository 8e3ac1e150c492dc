/*
 * Message describing an object to be scanned: its ID, download information, target core pool and
 * retry count.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using System;
using System.Runtime.Serialization;

namespace jalridex.mdcs.load.balancer.service
{
    [DataContract]
    public sealed class ObjectDiscoveredEvent : EventBusInternalMessage
    {
        /// <summary>
        /// Object ID, download information and pool ID must not be null; the retry count is stored
        /// as given, with no range check.
        /// </summary>
        public ObjectDiscoveredEvent(
            string objectId,
            DownloadObjectInformation downloadObjectInformation,
            string corePoolId,
            int retryCount)
        {
            ArgumentNullException.ThrowIfNull(objectId);
            ArgumentNullException.ThrowIfNull(downloadObjectInformation);
            ArgumentNullException.ThrowIfNull(corePoolId);

            ObjectId = objectId;
            DownloadObjectInformation = downloadObjectInformation;
            CorePoolId = corePoolId;
            RetryCount = retryCount;
        }

        [DataMember(Name = "ObjectId")] public string ObjectId { get; set; }
        [DataMember(Name = "DownloadObjectInformation")] public DownloadObjectInformation DownloadObjectInformation { get; set; }
        /// <summary>
        /// Serialized alongside the other members, so the retry count travels with the message.
        /// </summary>
        [DataMember(Name = "RetryCount")] public int RetryCount { get; set; }
        [DataMember(Name = "CorePoolId")] public string CorePoolId { get; set; }
    }
}
