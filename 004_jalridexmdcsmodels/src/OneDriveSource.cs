/*
 * OneDrive source whose group is the storage location; display paths strip a fixed root prefix
 * instead of the group.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.common;

namespace jalridex.mdcs.models;

[DataContract]
public sealed class OneDriveSource : StorageSource
{
	[DataMember] public string Group { get; set; }

	public override string GetFilePathForDisplay(string filePath) => PathHelper.RemoveSubPath(filePath, "root:/");

	public override string GetStorageLocation() => Group;
}
