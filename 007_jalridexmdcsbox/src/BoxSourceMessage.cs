/*
 * Data contract naming a Box source: a user by name and ID, a group name and a folder path.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.box;

[DataContract]
public sealed class BoxSourceMessage
{
    [DataMember]
    public string UserName { get; set; }

    [DataMember]
    public string GroupName { get; set; }

    [DataMember]
    public string UserId { get; set; }

    [DataMember]
    public string FolderPath { get; set; }
}
