/*
 * Models an Azure Files storage entry on the shared Storage base. Typed StorageCredentials and
 * Source properties cast the base-class values. Equality, hashing and IsSameStorage all use one
 * static comparer, which treats two entries as the same when account key, account name, share name
 * and folder location all match by ordinal string comparison.
 */
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalridex.mdcs.models;

public sealed class AzureFilesStorage : Storage, IEquatable<AzureFilesStorage>
{
    /// <summary>
    /// Hides the base property under a typed, init-only view that BSON mapping skips. Reading it
    /// throws InvalidCastException if the base holds another credentials type.
    /// </summary>
    [BsonIgnore]
    public new AzureFilesCredentials StorageCredentials
    {
        get => (AzureFilesCredentials)base.StorageCredentials;
        init => base.StorageCredentials = value;
    }

    [BsonIgnore]
    public new AzureFilesSource Source
    {
        get => (AzureFilesSource)base.Source;
        init => base.Source = value;
    }

    public override StorageType StorageType { get; set; } = new AzureFilesStorageType();

    /// <summary>
    /// Takes the Equals(Object) path, so a storage of any other concrete type is never the same
    /// storage.
    /// </summary>
    public override Boolean IsSameStorage(Storage storage) => Equals(storage);

    public override Boolean Equals(Object? obj) => obj is AzureFilesStorage other && Equals(other);

    private static readonly AzureFilesStorageEqualityComparer EqualityComparer = new();

    public Boolean Equals(AzureFilesStorage? other) => EqualityComparer.Equals(this, other);

    public override Int32 GetHashCode() => EqualityComparer.GetHashCode(this);
}

public sealed class AzureFilesStorageEqualityComparer : IEqualityComparer<AzureFilesStorage>
{
    public Boolean Equals(AzureFilesStorage? st1, AzureFilesStorage? st2)
    {
        if (st1 == null && st2 == null)
            return true;

        if (st1 == null || st2 == null)
            return false;

        var x = st1.StorageCredentials;
        var y = st2.StorageCredentials;

        var x2 = st1.Source;
        var y2 = st2.Source;

        // Null credentials or a null source count as null fields, so two entries that both lack
        // them compare equal on those fields.
        return String.Equals(x?.AccountKey, y?.AccountKey) && String.Equals(x?.AccountName, y?.AccountName) && String.Equals(x?.ShareName, y?.ShareName) &&
               String.Equals(x2?.FolderLocation, y2?.FolderLocation);
    }

    /// <summary>
    /// Concatenates all four compared fields, treating nulls as empty, so equal entries always hash
    /// alike.
    /// </summary>
    public Int32 GetHashCode(AzureFilesStorage obj) => (obj.StorageCredentials?.AccountName + obj.StorageCredentials?.AccountKey + obj.StorageCredentials?.ShareName + obj.Source?.FolderLocation).GetHashCode();
}
