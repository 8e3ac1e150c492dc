using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.data.layer;

/// <summary>
/// One stored object as it was processed ("object_identities"): where it is, which version, and
/// the actions taken on it, oldest first.
/// </summary>
public sealed class ObjectIdentity
{
    [BsonId]
    [BsonRepresentation(BsonType.ObjectId)]
    [BsonIgnoreIfDefault]
    public string Id { get; set; }
    public string StorageId { get; set; }
    public string Path { get; set; }
    public string StorageObjectHash { get; set; }
    public DateTime LastModifiedTime { get; set; }
    public ProcessingType ProcessingType { get; set; }
    public List<KeyValuePair<ObjectAction, ObjectActionDetails>> Actions { get; set; } = new();
}

public enum ObjectAction
{
    Discover,
    Scan,
    Remediation
}

public sealed class ObjectActionDetails
{
    public DateTime Date { get; set; }
    /// <summary>
    /// Where the object went when the action moved or replaced it.
    /// </summary>
    public string Path { get; set; }
}

public enum ProcessingType
{
    OnDemand,
    RealTime
}
