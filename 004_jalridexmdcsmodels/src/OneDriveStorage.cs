/*
 * OneDrive storage whose equality, hash code and same-storage check go through one shared static
 * comparer, with typed views over the inherited credentials and source.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models;

public sealed class OneDriveStorage : Storage, IEquatable<OneDriveStorage>
{
	/// <summary>
	/// Used by both Equals and GetHashCode, so equal storages hash alike.
	/// </summary>
	private static readonly OneDriveStorageEqualityComparer EqualityComparer = new OneDriveStorageEqualityComparer();

	public override StorageType StorageType { get; set; } = new OneDriveStorageType();

	[BsonIgnore] public new OneDriveCredentials StorageCredentials { get => (OneDriveCredentials)base.StorageCredentials; init => base.StorageCredentials = value; }

	[BsonIgnore] public new OneDriveSource Source { get => (OneDriveSource)base.Source; init => base.Source = value; }

	/// <summary>
	/// A non-OneDrive argument fails the type test in Equals(object) and yields false.
	/// </summary>
	public override bool IsSameStorage(Storage storage) => Equals(storage);

	public override bool Equals(object obj) => obj is OneDriveStorage storage && Equals(storage);
	public bool Equals(OneDriveStorage other) => EqualityComparer.Equals(this, other);
	public override int GetHashCode() => EqualityComparer.GetHashCode(this);
}
