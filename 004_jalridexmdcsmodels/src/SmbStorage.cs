/*
 * Base for SMB storages that casts the inherited credentials and source to SMB types and reports
 * no storage as the same.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models;

public abstract class SmbStorage : Storage
{
    [BsonIgnore] public new SmbCredentials StorageCredentials { get => (SmbCredentials)base.StorageCredentials; init => base.StorageCredentials = value; }

    [BsonIgnore] public new SmbSource Source { get => (SmbSource)base.Source; init => base.Source = value; }

    public override bool IsSameStorage(Storage storage) => false;
}
