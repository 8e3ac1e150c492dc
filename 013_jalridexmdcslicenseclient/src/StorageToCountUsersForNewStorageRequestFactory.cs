/*
 * Picks the converter that turns a storage into a count-users request. The choice is made by the
 * storage type's protocol, not by its vendor, so several vendors sharing one protocol share one
 * converter. Each call returns a new converter instance.
 */
using jalridex.mdcs.models;
using System;

namespace jalridex.mdcs.license.client
{
    public sealed class StorageToCountUsersForNewStorageRequestFactory : IStorageToCountUsersForNewStorageRequestFactory
    {
        public IStorageToCountUsersForNewStorageRequestConverter CreateStorageToCountUsersForNewStorageRequestConverter(StorageType storageType)
        {
            // The caller must pass the same StorageType the storage carries, because each
            // converter casts the storage to one model subtype and throws InvalidCastException on
            // any other.
            switch (storageType.ProtocolType)
            {                
                // AwsSdk storages get the S3 converter, which casts only the credentials and
                // source objects.
                case StorageProtocolType.AwsSdk:
                    return new AmazonS3StorageToCountUsersForNewStorageRequestConverter();
                case StorageProtocolType.GraphSdk:
                    return new OneDriveStorageToCountUsersForNewStorageRequestConverter();                
                case StorageProtocolType.BoxSdk:
                    return new BoxStorageToCountUsersForNewStorageRequestConverter();
                case StorageProtocolType.Smb:
                    return new SmbStorageToCountUsersForNewStorageRequestConverter();               
                case StorageProtocolType.AzureBlobSdk:
                    return new AzureBlobStorageToCountUsersForNewStorageRequestConverter();
                case StorageProtocolType.AlibabaCloudSdk:
                    return new AlibabaCloudStorageToCountUsersForNewStorageRequestConverter();
                case StorageProtocolType.GoogleCloudSdk:
                    return new GoogleCloudStorageToCountUsersForNewStorageRequestConverter();
                case StorageProtocolType.AzureFilesSdk:
                    return new AzureFilesStorageToCountUsersForNewStorageRequestConverter();
                // Any protocol type not listed above throws ArgumentOutOfRangeException, so each
                // new protocol needs a case and a converter here.
                default:
                    throw new ArgumentOutOfRangeException(nameof(storageType));
                    
            }
        }
    }
}
