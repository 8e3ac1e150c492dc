/*
 * Abstract base adding FileId and MetaDefenderCoreId strings, shared by the error, scanned,
 * post-processed and revert-start messages.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus
{
    public abstract class FileEvent : EventBusInternalMessage
    {
        [DataMember(Name = "FileId")] public string FileId { get; set; }

        [DataMember(Name = "MetaDefenderCoreId")]
        public string MetaDefenderCoreId { get; set; }
    }
}
