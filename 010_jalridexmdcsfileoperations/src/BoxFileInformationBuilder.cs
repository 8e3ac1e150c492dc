/*
 * Builds Box request descriptors, keyed by Box user id, file id and parent folder id, from file
 * records. Most descriptors copy ids straight from the file's BoxFileSource and owner, but a
 * cross-storage upload resolves its target folder. When the destination storage has a configured
 * folder path, it opens an admin client, then a user client for the move's user, and looks that
 * folder up. It falls back to parent "0" when the folder is not found. Unlike the builders that
 * return an empty object, metadata copy here gets a full descriptor pairing the source and
 * destination file ids, credentials and users.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using jalridex.mdcs.box;
using jalridex.mdcs.models;
using Task = System.Threading.Tasks.Task;
using TaskResult = System.Threading.Tasks.Task<jalridex.mdcs.file.operations.FileUploadInformation>;

namespace jalridex.mdcs.file.operations;

internal sealed class BoxFileInformationBuilder : IFileInformationBuilder
{
	/// <summary>
	/// Both factories are used only by CreateUploadFileInformation to resolve a configured
	/// destination folder.
	/// </summary>
	private readonly IBoxClientFactory _boxClientFactory;
	private readonly IBoxRequestsFactory _boxRequestsFactory;

	public BoxFileInformationBuilder(IBoxClientFactory boxClientFactory, IBoxRequestsFactory boxRequestsFactory)
	{
		_boxClientFactory = boxClientFactory ?? throw new ArgumentNullException(nameof(boxClientFactory));
		_boxRequestsFactory = boxRequestsFactory ?? throw new ArgumentNullException(nameof(boxRequestsFactory));
	}

	public FileUploadInformation CreateSameStorageUploadFileInformation(FileBase fileBase, Storage storage, Stream stream)
	{
		return new BoxFileUploadInformation
		{
			UserId = fileBase.FileOwner.UserId,
			FileName = fileBase.Name,
			ParentId = ((BoxFileSource)fileBase.FileSource).ParentId,
			Storage = storage,
			UploadStream = stream
		};
	}

	public async TaskResult CreateUploadFileInformation(FileBase fileBase, Storage destinationStorage, StorageSource initialStorageSource, Stream uploadStream, MoveDestinationConfig moveDestinationConfig)
	{
		var storageFolderPath = ((BoxSource)destinationStorage.Source).FolderPath;
		// The cast requires the BoxMoveDestinationConfig made by CreateMoveDestinationConfig; its
		// UserId is the Box user the upload is made as.
		var boxMoveDestinationConfig = (BoxMoveDestinationConfig)moveDestinationConfig;

		// With no configured folder path, no Box call is made. The move's ParentId is used, or "0"
		// when it is null or empty.
		if (string.IsNullOrWhiteSpace(storageFolderPath))
		{
			return new BoxFileUploadInformation
			{
				Storage = destinationStorage,
				UploadStream = uploadStream,
				UserId = boxMoveDestinationConfig.UserId,
				FileName = fileBase.Name,
				ParentId = string.IsNullOrEmpty(boxMoveDestinationConfig.ParentId) ? "0" : boxMoveDestinationConfig.ParentId
			};
		}

		try
		{
			// The user client is created from the admin client, so the admin client must be built
			// first; the folder lookup then runs through the user client.
			var defaultBoxClient = await _boxClientFactory.CreateAdminClient((BoxCredentials)destinationStorage.StorageCredentials).ConfigureAwait(false);
			var client = await _boxClientFactory.CreateUserClient(boxMoveDestinationConfig.UserId, defaultBoxClient).ConfigureAwait(false);
			var folder = await _boxRequestsFactory.CreateBoxItemsRequests().GetBoxStorageConfiguredFolder(client, storageFolderPath).ConfigureAwait(false);
			// A folder that is not found does not fail the upload; the file goes to parent "0"
			// instead.
			var parentId = folder == null ? "0" : folder.Id;

			return new BoxFileUploadInformation
			{
				Storage = destinationStorage, 
				UploadStream = uploadStream, 
				UserId = boxMoveDestinationConfig.UserId,
				FileName = fileBase.Name, 
				ParentId = parentId
			};
		}
		catch (BoxSdkRequestException boxSdkException)
		{
			// Only Box SDK request failures are wrapped as FileUploadException; other exceptions
			// from the factories pass through unchanged.
			throw new FileUploadException("Failed to create Box file upload information", boxSdkException);
		}
	}

	public FileDownloadInformation CreateDownloadFileInformation(Storage storage, FileBase fileBase)
	{
		return new BoxFileDownloadInformation
		{
			FileId = ((BoxFileSource)fileBase.FileSource).FileId,
			BoxCredentials = (BoxCredentials)storage.StorageCredentials,
			ParentId = ((BoxFileSource)fileBase.FileSource).ParentId,
			UserId = fileBase.FileOwner.UserId
		};
	}

	public FileDeleteInformation CreateDeleteFileInformation(Storage storage, FileBase fileBase)
	{
		return new BoxFileDeleteInformation
		{
			FileSource = fileBase.FileSource,
			StorageCredentials = storage.StorageCredentials,
			UserId = fileBase.FileOwner.UserId
		};
	}

	public FileRenameInformation CreateRenameFileInformation(Storage storage, FileBase fileBase, string newFileName)
	{
		return new BoxFileRenameInformation
		{
			FileSource = fileBase.FileSource,
			StorageCredentials = storage.StorageCredentials,
			UserId = fileBase.FileOwner.UserId,
			NewFileName = newFileName,
			OldFileName = fileBase.Name
		};
	}

	public CopyFileMetadataInformation CreateCopyFileMetadataInformation(Storage sourceStorage, Storage destinationStorage, FileBase sourceFile, FileOwner destinationFileOwner, FileSource destinationFileSource)
	{
		return new CopyBoxFileMetadataInformation
		{
			DestinationFileId = ((BoxFileSource)destinationFileSource).FileId,
			SourceFileId = ((BoxFileSource)sourceFile.FileSource).FileId,
			SourceStorageCredentials = (BoxCredentials)sourceStorage.StorageCredentials,
			DestinationStorageCredentials = (BoxCredentials)destinationStorage.StorageCredentials,
			SourceUserId = sourceFile.FileOwner.UserId,
			DestinationUserId = destinationFileOwner.UserId
		};
	}

	public MoveDestinationConfig CreateMoveDestinationConfig(MoveRemediationStorageConfig moveRemediationStorageConfig)
	{
		// LocationId becomes the parent folder id used only when the destination storage has no
		// folder path.
		return new BoxMoveDestinationConfig
		{
			UserId = moveRemediationStorageConfig.UserId,
			ParentId = moveRemediationStorageConfig.LocationId
		};
	}
}
