/*
 * Describes an S3 bucket and folder as a storage source, using the folder both as the storage
 * location and as the part removed from display paths.
 */
using jalridex.mdcs.common;
using System.Runtime.Serialization;

namespace jalridex.mdcs.models;

[DataContract]
public sealed class AmazonS3Source : StorageSource
{
	[DataMember] public string BucketName { get; set; }

	[DataMember] public string FolderLocation { get; set; }


	public override string GetFilePathForDisplay(string filePath) => PathHelper.RemoveSubPath(filePath, FolderLocation);

	public override string GetStorageLocation() => FolderLocation;
}
