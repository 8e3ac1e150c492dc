/*
 * Base for S3-style storages that exposes the inherited credentials and source as S3 types; the
 * casts throw if the base holds another type.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models;

public abstract class AwsSdkStorage : Storage
{
    [BsonIgnore] public new AmazonS3Credentials StorageCredentials { get => (AmazonS3Credentials)base.StorageCredentials; init => base.StorageCredentials = value; }

    [BsonIgnore] public new AmazonS3Source Source { get => (AmazonS3Source)base.Source; init => base.Source = value; }

    public override bool IsSameStorage(Storage storage) => false;
}
