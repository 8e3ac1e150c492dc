/*
 * Turns file records into Azure Blob request descriptors by splitting each stored path into a
 * container and a blob name. Download, delete and rename take the container from the file's own
 * source and strip it from the front of the path with RemoveContainerFromPath; same-storage upload
 * falls back to the storage's container when the file has none. Cross-storage uploads go to the
 * container named in the move configuration. When KeepFolderStructure is set, the blob name is the
 * origin-relative path computed by GetBlobNameWithFolderStructure for S3, Box, OneDrive or Blob
 * origins. CreateMoveDestinationConfig must supply the AzureMoveDestinationConfig that
 * CreateUploadFileInformation later casts.
 */
using System.IO;
using System.Threading.Tasks;
using jalridex.mdcs.models;

namespace jalridex.mdcs.file.operations;

internal sealed class AzureBlobFileInformationBuilder : IFileInformationBuilder
{
	public FileUploadInformation CreateSameStorageUploadFileInformation(FileBase fileBase, Storage storage, Stream stream)
	{
		// The file's own container wins; the storage-level container is used only when the file
		// source's Container is null, not when it is empty.
		var containerName = ((AzureBlobFileSource)fileBase.FileSource).Container ?? ((AzureBlobSource)storage.Source).Container;
		var blobName = RemoveContainerFromPath(fileBase.Path, containerName);

		return new AzureBlobFileUploadInformation
		{
			Storage = storage,
			UploadStream = stream,
			Name = blobName,
			ContainerName = containerName,
			BlobType = ((AzureBlobFileSource)fileBase.FileSource).BlobType,
		};
	}

	public async Task<FileUploadInformation> CreateUploadFileInformation(FileBase fileBase, Storage destinationStorage, StorageSource initialStorageSource, Stream uploadStream,
		MoveDestinationConfig azureMoveDestinationConfig)
	{
		var fileName = fileBase.Name;
		// Without KeepFolderStructure only the bare file name is used, so same-named files from
		// different origin folders map to the same blob name.
		if (azureMoveDestinationConfig.KeepFolderStructure)
		{
			fileName = GetBlobNameWithFolderStructure(initialStorageSource, fileBase);
		}

		// The config must be the AzureMoveDestinationConfig built by CreateMoveDestinationConfig,
		// or the cast inside throws. BlobType is copied from an Azure origin and defaults to Block
		// for files from any other vendor.
		return await Task.FromResult(new AzureBlobFileUploadInformation
		{
			Storage = destinationStorage,
			UploadStream = uploadStream,
			Name = fileName,
			ContainerName = ((AzureMoveDestinationConfig)azureMoveDestinationConfig).ContainerName,
			BlobType = fileBase.FileSource is AzureBlobFileSource azureSource ? azureSource.BlobType : BlobType.Block
		}).ConfigureAwait(false);
	}

	public FileDownloadInformation CreateDownloadFileInformation(Storage storage, FileBase fileBase)
	{
		var containerName = ((AzureBlobFileSource)fileBase.FileSource).Container;
		var blobName = RemoveContainerFromPath(fileBase.Path, containerName);

		return new AzureBlobFileDownloadInformation
		{
			ContainerName = containerName,
			AzureBlobCredentials = (AzureBlobCredentials)storage.StorageCredentials,
			Name = blobName
		};
	}

	public FileDeleteInformation CreateDeleteFileInformation(Storage storage, FileBase fileBase)
	{
		var containerName = ((AzureBlobFileSource)fileBase.FileSource).Container;
		var blobName = RemoveContainerFromPath(fileBase.Path, containerName);

		return new AzureBlobFileDeleteInformation
		{
			FileSource = fileBase.FileSource,
			StorageCredentials = storage.StorageCredentials,
			Name = blobName
		};
	}

	public FileRenameInformation CreateRenameFileInformation(Storage storage, FileBase fileBase, string newFileName)
	{
		var containerName = ((AzureBlobFileSource)fileBase.FileSource).Container;
		var blobName = RemoveContainerFromPath(fileBase.Path, containerName);
		// Keeps everything up to and including the last slash and swaps in the new name:
		// "dir/sub/a.txt" renamed to "b.txt" gives "dir/sub/b.txt". With no slash, LastIndexOf
		// returns -1, the prefix is empty and the result is just "b.txt".
		var newBlobName = blobName.Substring(0, blobName.LastIndexOf('/') + 1) + newFileName;

		return new AzureBlobFileRenameInformation
		{
			FileSource = fileBase.FileSource,
			StorageCredentials = storage.StorageCredentials,
			NewFileName = newBlobName,
			OldFileName = blobName
		};
	}

	public MoveDestinationConfig CreateMoveDestinationConfig(MoveRemediationStorageConfig moveRemediationStorageConfig)
	{
		// LocationId is read as the destination container name.
		return new AzureMoveDestinationConfig
		{
			ContainerName = moveRemediationStorageConfig.LocationId,
			KeepFolderStructure = moveRemediationStorageConfig.KeepFolderStructure
		};
	}

	public CopyFileMetadataInformation CreateCopyFileMetadataInformation(Storage sourceStorage, Storage destinationStorage, FileBase sourceFile, FileOwner destinationFileOwner, FileSource destinationFileSource)
	{
		//no need for a special metadata copy; when uploading the file we'll use the destination file path for the destination filename
		return new CopyFileMetadataInformation();
	}

	/// <summary>
	/// Removes the first occurrence of the container name plus one following character (the
	/// separator), if any. For example, "box1/dir/a.txt" with container "box1" becomes "dir/a.txt". The
	/// container name must appear in the path, otherwise IndexOf returns -1 and Remove throws.
	/// </summary>
	private static string RemoveContainerFromPath(string path, string containerName)
	{
		// An empty or whitespace container returns the path unchanged. The Math.Min bound keeps
		// the removal inside the string when the container ends the path: "box1" with container
		// "box1" removes 4 characters and leaves "".
		return string.IsNullOrWhiteSpace(containerName) ? path : path.Remove(path.IndexOf(containerName, System.StringComparison.Ordinal),
			System.Math.Min(containerName.Length + 1, path.Length - path.IndexOf(containerName, System.StringComparison.Ordinal)));
	}

	private static string GetBlobNameWithFolderStructure(StorageSource storageSource, FileBase file)
	{
		var originalFileName = file.Path;
		// folderLocation is the origin storage's configured location, which each case below cuts
		// off so that the blob name is relative to it.
		var folderLocation = storageSource.GetStorageLocation();

		switch (storageSource)
		{
			case AmazonS3Source:
				if (!string.IsNullOrWhiteSpace(folderLocation))
				{
					// The S3 folder location is removed along with whatever separator it contains:
					// "in/x/a.txt" with folder "in/" starts at index 3, takes 7 characters and
					// gives "x/a.txt". With no folder location the full key is kept.
					originalFileName = originalFileName.Substring(originalFileName.IndexOf(folderLocation, System.StringComparison.Ordinal) + folderLocation.Length, originalFileName.Length - originalFileName.IndexOf(folderLocation, System.StringComparison.Ordinal) - folderLocation.Length);
				}

				break;
			case BoxSource:
				if (string.IsNullOrWhiteSpace(folderLocation))
				{
					// With no configured folder, everything up to the second slash is dropped: for
					// "/root/x/a.txt" the second slash is at index 5, so the result starts at 6
					// and is "x/a.txt".
					originalFileName = originalFileName.Substring(originalFileName.IndexOf('/', originalFileName.IndexOf('/') + 1) + 1, originalFileName.Length - originalFileName.IndexOf('/', originalFileName.IndexOf('/') + 1) - 1);
				}
				else
				{
					originalFileName = RemoveFolderLocation();
				}

				break;
			case OneDriveSource:
				// OneDrive paths are cut right after the "/root:/" marker, which is expected in
				// the path: "/drive/root:/x/a.txt" gives "x/a.txt".
				originalFileName = originalFileName.Substring(originalFileName.IndexOf("/root:/", System.StringComparison.Ordinal) + "/root:/".Length, originalFileName.Length - originalFileName.IndexOf("/root:/", System.StringComparison.Ordinal) - "/root:/".Length);
				break;
			case AzureBlobSource:
				// Blob origins drop the folder location plus one separator character, the same as
				// the Box branch when a folder is set.
				originalFileName = RemoveFolderLocation();
				break;
		}

		// An origin of any other source type keeps its full stored path.
		return originalFileName;

		string RemoveFolderLocation()
		{
			// Skips the folder location and the one character after it. For "docs/x/a.txt" with
			// folder "docs", the result starts at index 5, runs 12-0-4-1=7 characters and is
			// "x/a.txt".
			return originalFileName.Substring(originalFileName.IndexOf(folderLocation, System.StringComparison.Ordinal) + folderLocation.Length + 1, originalFileName.Length - originalFileName.IndexOf(folderLocation, System.StringComparison.Ordinal) - folderLocation.Length - 1);
		}
	}
}
