/*
 * File message that reports a PostProcessedFileStatus value from the models namespace together
 * with the SourceStorageId string.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class FilePostProcessedEvent : FileEvent
{
    [DataMember(Name = "PostProcessedFileStatus")]
    public PostProcessedFileStatus PostProcessedFileStatus { get; set; }

    [DataMember(Name = "SourceStorageId")] public string SourceStorageId { get; set; }
}
