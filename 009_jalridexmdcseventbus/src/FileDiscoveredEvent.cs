/*
 * Describes one discovered file by FileId, with a FileDownloadInformation object, a RetryCount
 * integer that is 0 when unset, and a CorePoolId string; other messages embed it whole.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.file.operations;

namespace jalridex.mdcs.eventbus
{
    [DataContract]
    public sealed class FileDiscoveredEvent : EventBusInternalMessage
    {
        [DataMember(Name = "FileId")] public string FileId { get; set; }
        
        [DataMember(Name = "FileDownloadInformation")] public FileDownloadInformation FileDownloadInformation { get; set; }

        [DataMember(Name = "RetryCount")] public int RetryCount { get; set; }

        [DataMember(Name = "CorePoolId")] public string CorePoolId { get; set; }
    }
}
