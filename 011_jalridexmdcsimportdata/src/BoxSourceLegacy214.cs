/*
 * Box source of a legacy storage, giving the user by name and by id, plus the folder path.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class BoxSourceLegacy214 : StorageSourceLegacy214
{
    [DataMember]
    public string UserName { get; set; }

    [DataMember]
    public string UserId { get; set; }

    [DataMember]
    public string FolderPath { get; set; }
}
