/*
 * Azure Blob storage whose equality, hash code and same-storage check all go through one shared
 * comparer configured by credentials.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models;

public sealed class AzureBlobStorage : Storage, IEquatable<AzureBlobStorage>
{
	/// <summary>
	/// Shared by Equals and GetHashCode, so hash-based collections see equal objects with equal
	/// hashes.
	/// </summary>
	private static readonly AzureBlobStorageEqualityComparer EqualityComparer = new(AzureBlobEqualityStrategy.ByCredentials);

	public override StorageType StorageType { get; set; } = new AzureBlobStorageType();

	[BsonIgnore] public new AzureBlobCredentials StorageCredentials { get => (AzureBlobCredentials)base.StorageCredentials; init => base.StorageCredentials = value; }

	[BsonIgnore] public new AzureBlobSource Source { get => (AzureBlobSource)base.Source; init => base.Source = value; }

	/// <summary>
	/// Goes through Equals(object), so a storage of any other type returns false.
	/// </summary>
	public override bool IsSameStorage(Storage storage) => Equals(storage);
	
	public override bool Equals(object obj) => obj is AzureBlobStorage storage && Equals(storage);

	public bool Equals(AzureBlobStorage other) => EqualityComparer.Equals(this, other);
	
	public override int GetHashCode() => EqualityComparer.GetHashCode(this);
}
