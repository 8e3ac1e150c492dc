/*
 * Data contract recording a Box object's location together with its user's details; the
 * constructor sets StorageProtocolType to the same constant 2 used by BoxObjectSource.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.box;

[DataContract]
public sealed class BoxObjectStorageMetadata
{
    private const int BoxProtocolType = 2;

    /// <summary>
    /// No argument is null-checked, so any of these values may be null.
    /// </summary>
    public BoxObjectStorageMetadata(string userId, string emailAddress, string fullName, string userName, string parentId, string objectId)
    {
        UserId = userId;
        EmailAddress = emailAddress;
        FullName = fullName;
        UserName = userName;
        ParentId = parentId;
        ObjectId = objectId;
        StorageProtocolType = BoxProtocolType;
    }

    [DataMember]
    public string UserId { get; set; }

    [DataMember]
    public string EmailAddress { get; set; }

    [DataMember]
    public string FullName { get; set; }

    [DataMember]
    public string UserName { get; set; }

    [DataMember]
    public string ParentId { get; set; }

    [DataMember]
    public string ObjectId { get; set; }

    [DataMember]
    public int StorageProtocolType { get; set; }
}
