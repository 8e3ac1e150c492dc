/*
 * Models an Alibaba Cloud storage entry on the shared Storage base and defines when two entries
 * are the same storage. The typed StorageCredentials and Source properties cast the base-class
 * values. Equals, GetHashCode and IsSameStorage all go through one static comparer that matches on
 * access key ID, secret, bucket name and folder location.
 */
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalridex.mdcs.models;

public sealed class AlibabaCloudStorage : Storage, IEquatable<AlibabaCloudStorage>
{
    /// <summary>
    /// BsonIgnore keeps this typed view out of BSON mapping. The getter throws InvalidCastException
    /// if the base value holds another credentials type.
    /// </summary>
    [BsonIgnore]
    public new AlibabaCloudCredentials StorageCredentials
    {
        get => (AlibabaCloudCredentials)base.StorageCredentials;
        init => base.StorageCredentials = value;
    }

    [BsonIgnore]
    public new AlibabaCloudSource Source
    {
        get => (AlibabaCloudSource)base.Source;
        init => base.Source = value;
    }

    public override StorageType StorageType { get; set; } = new AlibabaCloudStorageType();

    public override Boolean IsSameStorage(Storage storage) => Equals(storage);

    public override Boolean Equals(Object? obj) => obj is AlibabaCloudStorage other && Equals(other);

    private static readonly AlibabaCloudStorageEqualityComparer EqualityComparer = new();

    public Boolean Equals(AlibabaCloudStorage? other) => EqualityComparer.Equals(this, other);

    public override Int32 GetHashCode() => EqualityComparer.GetHashCode(this);
}

public sealed class AlibabaCloudStorageEqualityComparer : IEqualityComparer<AlibabaCloudStorage>
{
    public Boolean Equals(AlibabaCloudStorage? st1, AlibabaCloudStorage? st2)
    {
        if (st1 == null && st2 == null)
            return true;

        if (st1 == null || st2 == null)
            return false;

        var x = st1.StorageCredentials;
        var y = st2.StorageCredentials;

        // When both entries lack credentials, both sides are null, String.Equals(null, null) is
        // true, and the check goes on to the source.
        if (!String.Equals(x?.AccessKeyId, y?.AccessKeyId) || !String.Equals(x?.AccessKeySecret, y?.AccessKeySecret))
            return false;

        return String.Equals(st1.Source?.BucketName, st2.Source?.BucketName) && String.Equals(st1.Source?.FolderLocation, st2.Source?.FolderLocation);
    }

    /// <summary>
    /// Joins key ID, secret and bucket name, with null parts concatenating as empty. Folder
    /// location is left out, so entries that differ only by folder share a hash, which keeps it
    /// consistent with Equals.
    /// </summary>
    public Int32 GetHashCode(AlibabaCloudStorage obj) => (obj.StorageCredentials?.AccessKeyId + obj.StorageCredentials?.AccessKeySecret + obj.Source?.BucketName).GetHashCode();
}
