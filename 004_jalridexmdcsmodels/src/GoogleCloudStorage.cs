/*
 * Models a Google Cloud storage entry on the shared Storage base. Typed StorageCredentials and
 * Source properties cast the base-class values. Equals, GetHashCode and IsSameStorage delegate to
 * one static GoogleCloudStorageEqualityComparer, so that comparer alone decides identity.
 */
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalridex.mdcs.models;

public sealed class GoogleCloudStorage : Storage, IEquatable<GoogleCloudStorage>
{
    /// <summary>
    /// BsonIgnore keeps this typed view out of BSON mapping. A base value of another credentials
    /// type makes the getter throw InvalidCastException.
    /// </summary>
    [BsonIgnore]
    public new GoogleCloudCredentials StorageCredentials
    {
        get => (GoogleCloudCredentials)base.StorageCredentials;
        init => base.StorageCredentials = value;
    }

    [BsonIgnore]
    public new GoogleCloudSource Source
    {
        get => (GoogleCloudSource)base.Source;
        init => base.Source = value;
    }

    public override StorageType StorageType { get; set; } = new GoogleCloudStorageType();

    /// <summary>
    /// Goes through Equals(Object), so any non-GoogleCloudStorage argument gives false.
    /// </summary>
    public override Boolean IsSameStorage(Storage storage) => Equals(storage);

    public override Boolean Equals(Object? obj) => obj is GoogleCloudStorage other && Equals(other);

    private static readonly GoogleCloudStorageEqualityComparer EqualityComparer = new();

    public Boolean Equals(GoogleCloudStorage? other) => EqualityComparer.Equals(this, other);

    public override Int32 GetHashCode() => EqualityComparer.GetHashCode(this);
}
