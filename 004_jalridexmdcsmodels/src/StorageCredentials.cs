/*
 * Abstract base for storage credentials. BsonKnownTypes registers the eight listed subclasses, so
 * the MongoDB driver can deserialize stored documents into the right concrete type.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    [BsonKnownTypes(typeof(AmazonS3Credentials), typeof(OneDriveCredentials), typeof(BoxCredentials), typeof(SmbCredentials), typeof(AzureBlobCredentials), typeof(AzureFilesCredentials), typeof(AlibabaCloudCredentials), typeof(GoogleCloudCredentials))]
    public abstract class StorageCredentials
    {
        protected StorageCredentials() { }
    }
}
