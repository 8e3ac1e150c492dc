/*
 * Carries FilePath, FileId and UserId strings with DecryptStatus and Result values; it derives
 * from the base message directly, not from FileEvent.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class RevertEncryptedFileCompleteEvent : EventBusInternalMessage
{
    [DataMember(Name = "FilePath")] public string FilePath { get; set; }

    [DataMember(Name = "FileId")] public string FileId { get; set; }
    
    [DataMember(Name = "UserId")] public string UserId { get; set; }
    
    [DataMember(Name = "DecryptStatus")] public DecryptStatus DecryptStatus { get; set; }

    [DataMember(Name = "Result")] public Result Result { get; set; }

}
