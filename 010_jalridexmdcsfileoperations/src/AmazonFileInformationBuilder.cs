/*
 * Builds the Amazon S3 request descriptors for upload, download, delete and rename from a stored
 * file record and its storage, without calling S3 itself. A cross-storage upload gets a key made
 * of the file's name prefixed by the destination's folder location. Same-storage uploads,
 * downloads, deletes and renames reuse the file's existing path as the key. Move configuration and
 * metadata-copy descriptors come back as empty default objects.
 */
using System.IO;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using Task = System.Threading.Tasks.Task;
using TaskResult = System.Threading.Tasks.Task<jalridex.mdcs.file.operations.FileUploadInformation>;

namespace jalridex.mdcs.file.operations;

internal sealed class AmazonFileInformationBuilder : IFileInformationBuilder
{
	public FileUploadInformation CreateSameStorageUploadFileInformation(FileBase fileBase, Storage storage, Stream stream)
	{
		// Only storage is null-checked here; fileBase is read directly below.
		if (storage is null)
		{
			throw new System.ArgumentNullException(nameof(storage));
		}

		return new AmazonS3FileUploadInformation
		{
			FilePath = fileBase.Path,
			Storage = storage,
			UploadStream = stream
		};
	}

	public async TaskResult CreateUploadFileInformation(FileBase fileBase, Storage destinationStorage, StorageSource initialStorageSource, Stream uploadStream, MoveDestinationConfig moveDestinationConfig)
	{
		var fileName = fileBase.Name;
		// The cast assumes an S3-backed destination, and any other source type throws
		// InvalidCastException. initialStorageSource and moveDestinationConfig are never read, so
		// only the bare file name from the origin is kept.
		var destinationSource = (AmazonS3Source)destinationStorage.Source;

		if (!destinationSource.FolderLocation.IsNullOrWhiteSpace())
		{
			// The two parts are joined with no separator added. Folder "archive/" and name "a.txt"
			// give the key "archive/a.txt", so the folder location must carry its own trailing
			// slash.
			fileName = destinationSource.FolderLocation + fileName;
		}

		// The work is synchronous; Task.FromResult only wraps the result to fit the asynchronous
		// interface method.
		return await Task.FromResult(new AmazonS3FileUploadInformation
		{
			FilePath = fileName,
			Storage = destinationStorage,
			UploadStream = uploadStream
		}).ConfigureAwait(false);
	}

	public FileDownloadInformation CreateDownloadFileInformation(Storage storage, FileBase fileBase)
	{
		// The key is the file's stored path as-is and the bucket comes from the storage source.
		// Credentials and source are cast, so non-S3 storage throws.
		return new AmazonS3FileDownloadInformation
		{
			KeyName = fileBase.Path,
			AmazonS3Credentials = (AmazonS3Credentials)storage.StorageCredentials,
			BucketName = ((AmazonS3Source)storage.Source).BucketName
		};
	}

	public FileDeleteInformation CreateDeleteFileInformation(Storage storage, FileBase fileBase)
	{
		return new AmazonS3FileDeleteInformation
		{
			FileSource = fileBase.FileSource,
			Source = (AmazonS3Source)storage.Source,
			StorageCredentials = storage.StorageCredentials,
			KeyName = fileBase.Path
		};
	}

	public FileRenameInformation CreateRenameFileInformation(Storage storage, FileBase fileBase, string newFileName)
	{
		return new AmazonS3FileRenameInformation
		{
			FileSource = fileBase.FileSource,
			Source = (AmazonS3Source)storage.Source,
			StorageCredentials = storage.StorageCredentials,
			KeyName = fileBase.Path,
			NewFileName = newFileName,
			OldFileName = fileBase.Name
		};
	}

	public MoveDestinationConfig CreateMoveDestinationConfig(MoveRemediationStorageConfig moveRemediationStorageConfig)
	{
		// The argument is ignored, because S3 uploads take their target from the destination
		// storage's folder location instead.
		return new MoveDestinationConfig();
	}

	public CopyFileMetadataInformation CreateCopyFileMetadataInformation(Storage sourceStorage, Storage destinationStorage, FileBase sourceFile, FileOwner destinationFileOwner, FileSource destinationFileSource)
	{
		//no need for a special metadata copy; when uploading the file we'll use the destination file path for the destination filename
		return new CopyFileMetadataInformation();
	}
}
