using jalridex.mdss.eventbus.common;
using jalridex.mdcs.models;
using jalridex.mdss.core.infrastructure;
using System.Runtime.Serialization;

namespace jalridex.mdss.remediations.service
{
    /// <summary>
    /// The event that will be triggered when a file reaches a specific phase during the scanning process.
    /// </summary>
    [DataContract]
    public sealed class ObjectPostProcessedEvent : ObjectEvent
    {
        /// <summary>
        /// The explicit names tie these fields to the message contract. SourceStorageId may be
        /// null.
        /// </summary>
        [DataMember(Name = "PostProcessedFileStatus")]
        public PostProcessedObjectStatus PostProcessedFileStatus { get; set; }

        [DataMember(Name = "SourceStorageId")]
        public string? SourceStorageId { get; set; }

        /// <summary>
        /// The data contract keeps no inherited member, so the object id is read here, under the
        /// name 019's FilePostProcessedEvent (bus 009) sends it with.
        /// </summary>
        [DataMember(Name = "FileId")]
        public new string ObjectId { get => base.ObjectId; set => base.ObjectId = value; }
    }
}
