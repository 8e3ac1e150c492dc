/*
 * Abstract storage source persisted polymorphically through the listed known types; each subclass
 * defines its storage location and how file paths are shown.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models;

[BsonKnownTypes(typeof(AmazonS3Source), typeof(OneDriveSource), typeof(SmbSource), typeof(BoxSource), typeof(AzureBlobSource), typeof(AzureFilesSource), typeof(AlibabaCloudSource), typeof(GoogleCloudSource))]
public abstract class StorageSource
{
    public abstract string GetFilePathForDisplay(string filePath);

    public abstract string GetStorageLocation();
}
