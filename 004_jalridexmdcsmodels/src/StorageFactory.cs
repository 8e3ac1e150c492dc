/*
 * Builds the concrete storage subclass for a vendor value and fills its shared fields; create and
 * update share one path and differ only in whether an id is set.
 */
namespace jalridex.mdcs.models
{
	public sealed class StorageFactory : IStorageFactory
	{
		/// <summary>
		/// Same as CreateStorage, but carries the given id into the result.
		/// </summary>
		public Storage UpdateStorage(StorageVendorType storageVendorType, string storageId, string name, ScanConfig scanConfig, StorageCredentials storageCredentials,
			StorageSource storageSource)
			=> CreateStorageCore(storageVendorType, name, scanConfig, storageCredentials, storageSource, storageId);

		/// <summary>
		/// The result has a null Id and no ClientId, since neither is set here.
		/// </summary>
		public Storage CreateStorage(StorageVendorType storageVendorType, string name, ScanConfig scanConfig, StorageCredentials storageCredentials, StorageSource storageSource)
			=> CreateStorageCore(storageVendorType, name, scanConfig, storageCredentials, storageSource);

		private static Storage CreateStorageCore(StorageVendorType storageVendorType, string name, ScanConfig scanConfig, StorageCredentials storageCredentials, StorageSource storageSource,
			string storageId = null)
		{
			// Example: StorageVendorType.Box with name HR yields a BoxStorage named HR whose
			// StorageType comes from its own initializer; any vendor value without an arm throws
			// ArgumentOutOfRangeException.
			return storageVendorType switch
			{
				StorageVendorType.OneDrive => CreateStorageWithType<OneDriveStorage>(name, scanConfig, storageId, storageCredentials, storageSource),
				StorageVendorType.AzureFiles => CreateStorageWithType<AzureFilesStorage>(name, scanConfig, storageId, storageCredentials, storageSource),
				StorageVendorType.AmazonS3 => CreateStorageWithType<AmazonS3Storage>(name, scanConfig, storageId, storageCredentials, storageSource),
				StorageVendorType.S3Compatible => CreateStorageWithType<S3CompatibleStorage>(name, scanConfig, storageId, storageCredentials, storageSource),
				StorageVendorType.DellIsilon => CreateStorageWithType<DellIsilonStorage>(name, scanConfig, storageId, storageCredentials, storageSource),
				StorageVendorType.SmbCompatible => CreateStorageWithType<SmbCompatibleStorage>(name, scanConfig, storageId, storageCredentials, storageSource),
				StorageVendorType.Box => CreateStorageWithType<BoxStorage>(name, scanConfig, storageId, storageCredentials, storageSource),
				StorageVendorType.AzureBlob => CreateStorageWithType<AzureBlobStorage>(name, scanConfig, storageId, storageCredentials, storageSource),
				StorageVendorType.AlibabaCloud => CreateStorageWithType<AlibabaCloudStorage>(name, scanConfig, storageId, storageCredentials, storageSource),
				StorageVendorType.GoogleCloud => CreateStorageWithType<GoogleCloudStorage>(name, scanConfig, storageId, storageCredentials, storageSource),
				_ => throw new ArgumentOutOfRangeException(nameof(storageVendorType), storageVendorType, null),
			};
		}

		/// <summary>
		/// Properties are set through Storage's members because T is only known as Storage, so
		/// credentials and source are stored uncast, and a mismatched type only fails when a
		/// subclass's typed property is read.
		/// </summary>
		private static Storage CreateStorageWithType<T>(string name, ScanConfig scanConfig, string storageId, StorageCredentials storageCredentials, StorageSource storageSource) where T : Storage, new()
			=> new T { Name = name, ScanConfig = scanConfig, Id = storageId, StorageCredentials = storageCredentials, Source = storageSource };
	}
}
