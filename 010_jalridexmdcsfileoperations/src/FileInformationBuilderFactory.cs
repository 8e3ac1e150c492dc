using System;
using jalridex.mdcs.box;
using jalridex.mdcs.models;

namespace jalridex.mdcs.file.operations;

/// <summary>
/// Chooses the storage-specific builder for each vendor kind. Builders are created per call, so
/// none of them is shared between operations.
/// </summary>
public sealed class FileInformationBuilderFactory : IFileInformationBuilderFactory
{
	private readonly IBoxClientFactory _boxClientFactory;
	private readonly IBoxRequestsFactory _boxRequestsFactory;

	/// <summary>
	/// Both Box dependencies are required up front because the Box builder needs them to resolve
	/// the destination folder during upload.
	/// </summary>
	public FileInformationBuilderFactory(IBoxClientFactory boxClientFactory, IBoxRequestsFactory boxRequestsFactory)
	{
		_boxClientFactory = boxClientFactory ?? throw new ArgumentNullException(nameof(boxClientFactory));
		_boxRequestsFactory = boxRequestsFactory ?? throw new ArgumentNullException(nameof(boxRequestsFactory));
	}

	public IFileInformationBuilder CreateFileInformationBuilder(StorageType storageType)
	{
		// Only the vendor kind decides the builder. S3-compatible storages reuse the Amazon builder
		// because both go through the S3 source and credential types, and every SMB-style vendor
		// shares one generic builder typed by its storage class. Azure Files is no SMB storage and
		// has no file operations here.
		return storageType.VendorType switch
		{
			StorageVendorType.AmazonS3 => new AmazonFileInformationBuilder(),
			StorageVendorType.S3Compatible => new AmazonFileInformationBuilder(),
			StorageVendorType.OneDrive => new OneDriveFileInformationBuilder(),
			StorageVendorType.Box => new BoxFileInformationBuilder(_boxClientFactory, _boxRequestsFactory),
			StorageVendorType.DellIsilon => new SmbFileInformationBuilder<DellIsilonStorage>(),
			StorageVendorType.SmbCompatible => new SmbFileInformationBuilder<SmbCompatibleStorage>(),
			StorageVendorType.AzureBlob => new AzureBlobFileInformationBuilder(),

			_ => throw new ArgumentOutOfRangeException(nameof(storageType), storageType, null)
		};
	}
}
