/*
 * Builds OneDrive request descriptors from file records without calling OneDrive. Same-storage
 * uploads reuse the file's drive and parent folder with an empty user id. Cross-storage uploads
 * instead take the user and drive from the OneDriveMoveDestinationConfig that
 * CreateMoveDestinationConfig builds, and leave the parent folder empty. Download, delete and
 * rename pass the file's source and the storage credentials through, and downloads add the owner's
 * user id.
 */
using System.IO;
using System.Threading.Tasks;
using jalridex.mdcs.models;

namespace jalridex.mdcs.file.operations
{
	internal sealed class OneDriveFileInformationBuilder : IFileInformationBuilder
	{
		public FileUploadInformation CreateSameStorageUploadFileInformation(FileBase fileBase, Storage storage, Stream stream)
		{
			// The drive and parent folder ids come from the file's own source, so the upload
			// targets the folder the file came from. UserId is left empty here, unlike
			// cross-storage uploads.
			return new OneDriveFileUploadInformation
			{
				FileName = fileBase.Name,
				UserId = string.Empty,
				Size = fileBase.Size,
				DriveId = ((OneDriveFileSource)fileBase.FileSource).DriveId,
				ParentFolderId = ((OneDriveFileSource)fileBase.FileSource).ParentFolderId,
				Storage = storage,
				UploadStream = stream
			};
		}

		public async Task<FileUploadInformation> CreateUploadFileInformation(FileBase fileBase, Storage destinationStorage, StorageSource initialStorageSource, Stream uploadStream, MoveDestinationConfig moveDestinationConfig)
		{
			// Both casts need the config built by CreateMoveDestinationConfig. A null DriveId
			// becomes an empty string, and ParentFolderId is always empty here. The work is
			// synchronous and only wrapped in a task.
			return await Task.FromResult(new OneDriveFileUploadInformation
			{
				Storage = destinationStorage,
				UploadStream = uploadStream,
				FileName = fileBase.Name,
				Size = fileBase.Size,
				UserId = ((OneDriveMoveDestinationConfig)moveDestinationConfig).UserId,
				DriveId = ((OneDriveMoveDestinationConfig)moveDestinationConfig).DriveId ?? string.Empty,
				ParentFolderId = string.Empty
			}).ConfigureAwait(false);
		}

		public FileDownloadInformation CreateDownloadFileInformation(Storage storage, FileBase fileBase)
		{
			// The file source is cast, so a file from another vendor throws InvalidCastException.
			return new OneDriveFileDownloadInformation
			{
				OneDriveCredentials = (OneDriveCredentials)storage.StorageCredentials,
				FileSource = (OneDriveFileSource) fileBase.FileSource,
				OwnerId = fileBase.FileOwner.UserId
			};
		}

		public FileDeleteInformation CreateDeleteFileInformation(Storage storage, FileBase fileBase)
		{
			return new OneDriveFileDeleteInformation()
			{
				FileSource = fileBase.FileSource,
				StorageCredentials = storage.StorageCredentials
			};
		}

		public FileRenameInformation CreateRenameFileInformation(Storage storage, FileBase fileBase, string newFileName)
		{
			return new OneDriveFileRenameInformation
			{
				FileSource = fileBase.FileSource,
				StorageCredentials = storage.StorageCredentials,
				NewFileName = newFileName,
				OldFileName = fileBase.Name
			};
		}

		public MoveDestinationConfig CreateMoveDestinationConfig(MoveRemediationStorageConfig moveRemediationStorageConfig)
		{
			// LocationId is read as the destination drive id, which cross-storage uploads then
			// use.
			return new OneDriveMoveDestinationConfig
			{
				UserId = moveRemediationStorageConfig.UserId,
				DriveId = moveRemediationStorageConfig.LocationId
			};
		}

		public CopyFileMetadataInformation CreateCopyFileMetadataInformation(Storage sourceStorage, Storage destinationStorage, FileBase sourceFile, FileOwner destinationFileOwner, FileSource destinationFileSource)
		{
			//no need for a special metadata copy; when uploading the file we'll use the destination file path for the destination filename
			return new CopyFileMetadataInformation();
		}
	}
}
