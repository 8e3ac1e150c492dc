/*
 * Implements download, upload, delete, rename and metadata copy against Box by overriding the
 * hooks of the FileOperationsService base class. Each hook casts the generic information object to
 * its Box-specific subtype. It then builds an admin client from credentials and, from it, a client
 * for the given user ID, and runs one request from the requests factory through that user client.
 * Box SDK request failures are turned into the matching file-operation exception, and most hooks
 * log them first. When an upload hits a name clash, it finds the existing file in the parent
 * folder, deletes and purges it through DeleteFileHook, and uploads once more.
 */
using Box.V2.Models;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.file.operations;

internal sealed class BoxFileOperationsService : FileOperationsService
{
  private readonly IBoxClientFactory _boxClientFactory;
  private readonly IFileApi _fileApi;
  private readonly IBoxMetadataCloner _boxMetadataCloner;
  private readonly IBoxFileOperationsRequestsFactory _boxFileOperationsRequestsFactory;
  private readonly IBoxItemsRequests _boxItemsRequests;
  /// <summary>
  /// Page size passed to the folder listing when searching the parent folder for a file with the
  /// upload's name.
  /// </summary>
  private const int ItemsRequestLimit = 1000;

  /// <summary>
  /// Fields requested for each folder item during that search; only the name is needed for the
  /// match.
  /// </summary>
  private readonly IEnumerable<string> _boxItemRequestFields = new[]
  {
    "name"
  };

  /// <summary>
  /// Every dependency is required; a null argument throws ArgumentNullException.
  /// </summary>
  internal BoxFileOperationsService(
    IBoxClientFactory boxClientFactory,
    IFileInformationBuilderFactory storageFileOperationsFactory,
    IFileApi fileApi,
    IBoxMetadataCloner boxMetadataCloner,
    IBoxFileOperationsRequestsFactory boxFileOperationsRequestsFactory,
    IBoxItemsRequests boxItemsRequests) : base(storageFileOperationsFactory)
  {
    _boxClientFactory = boxClientFactory ?? throw new ArgumentNullException(nameof(boxClientFactory));
    _fileApi = fileApi ?? throw new ArgumentNullException(nameof(fileApi));
    _boxMetadataCloner = boxMetadataCloner ?? throw new ArgumentNullException(nameof(boxMetadataCloner));
    _boxFileOperationsRequestsFactory = boxFileOperationsRequestsFactory ??
                                        throw new ArgumentNullException(nameof(boxFileOperationsRequestsFactory));
    _boxItemsRequests = boxItemsRequests ?? throw new ArgumentNullException(nameof(boxItemsRequests));
  }

  protected override async Task<Stream> GetStreamHook(
    FileDownloadInformation fileDownloadInformation,
    CancellationToken cancellationToken)
  {
    // Cancellation is checked before any Box client is created.
    cancellationToken.ThrowIfCancellationRequested();
    try
    {
      // The cast sits inside the try, but an InvalidCastException from a non-Box object is not
      // caught, because only BoxSdkRequestException is handled below.
      var boxFileDownloadInformation = (BoxFileDownloadInformation)fileDownloadInformation;

      // The admin client serves only to build the user client, so the download itself is requested
      // through the client for the given user ID.
      var adminBoxClient = await _boxClientFactory
        .CreateAdminClient(boxFileDownloadInformation.BoxCredentials, cancellationToken)
        .ConfigureAwait(false);

      var userClient = await _boxClientFactory
        .CreateUserClient(boxFileDownloadInformation.UserId, adminBoxClient, cancellationToken)
        .ConfigureAwait(false);

      return await _boxFileOperationsRequestsFactory.DownloadItem(userClient, boxFileDownloadInformation.FileId)
        .Execute(cancellationToken)
        .ConfigureAwait(false);
    }
    catch (BoxSdkRequestException ex)
    {
      ServiceLogger.LogException(LoggerName.File, "Unable to retrieve file", ex, LogLevel.High);
      // The original SDK exception is kept as the inner exception, and the failure is logged
      // before it is rethrown.
      throw new FileDownloadException("Error encountered when retrieving an object from Box", ex);
    }
  }

  protected override async Task<UploadFileResult> UploadFileHook(
    FileUploadInformation fileUploadInformation,
    CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();

    // Cast outside the try so that the catch block can use the file name and parent ID in its log
    // message.
    var boxFileUploadInformation = (BoxFileUploadInformation)fileUploadInformation;
    // Stays null unless a non-seekable stream forces a temporary copy; the finally block deletes
    // the file only when this is set.
    string? tempFile = null;

    try
    {
      // Credentials come from the storage attached to the upload information, not from a field of
      // the Box subtype.
      var adminBoxClient = await _boxClientFactory
        .CreateAdminClient((BoxCredentials)fileUploadInformation.Storage.StorageCredentials, cancellationToken)
        .ConfigureAwait(false);

      var userClient = await _boxClientFactory
        .CreateUserClient(boxFileUploadInformation.UserId, adminBoxClient, cancellationToken)
        .ConfigureAwait(false);

      var parentFolder = new BoxRequestEntity
      {
        Id = boxFileUploadInformation.ParentId
      };
      var uploadFileRequest = new BoxFileRequest
      {
        Name = boxFileUploadInformation.FileName,
        Parent = parentFolder
      };


      BoxFile uploadResult;
      // A seekable stream is uploaded directly. Otherwise the data is first copied to a temporary
      // file, so the upload always reads from a seekable stream.
      if (fileUploadInformation.UploadStream.CanSeek)
      {
        uploadResult = await HandleStreamUpload(userClient, uploadFileRequest, fileUploadInformation.UploadStream,
            boxFileUploadInformation, cancellationToken)
          .ConfigureAwait(false);
      }
      else
      {
        tempFile = _fileApi.CreateTempFile();
        var tempStream = _fileApi.CreateFileStream(tempFile, FileMode.Open, FileAccess.ReadWrite);

        // The temporary stream is disposed here, before the finally block tries to delete its
        // file.
        await using (tempStream)
        {
          await fileUploadInformation.UploadStream.CopyToAsync(tempStream, cancellationToken)
            .ConfigureAwait(false);
          // Rewinds after the copy; without it the upload would start at the end of the data and
          // send nothing.
          tempStream.ResetPosition();

          uploadResult = await HandleStreamUpload(userClient, uploadFileRequest, tempStream, boxFileUploadInformation,
              cancellationToken)
            .ConfigureAwait(false);
        }
      }

      // Converts the Box file that the request returns into the generic upload result.
      return GetUploadResult(uploadResult);
    }
    catch (Exception ex) when (ex is IOException or BoxSdkRequestException)
    {
      // Only IO and Box SDK failures are logged and wrapped here. A FileUploadException raised
      // while replacing an existing file propagates unchanged.
      ServiceLogger.LogException(LoggerName.FileOperations,
        "Unable to upload file with name " + boxFileUploadInformation.FileName +
        " to the parent folder with ID " + boxFileUploadInformation.ParentId, ex, LogLevel.High);
      throw new FileUploadException("Error encountered on server when writing an object to Box", ex);
    }
    finally
    {
      // Runs on success and on failure, so the temporary copy is removed either way.
      if (tempFile.IsNullOrWhiteSpace() == false)
      {
        _fileApi.SafeDelete(tempFile!);
      }
    }
  }

  /// <summary>
  /// Uploads once. On a name clash it deletes the same-named file and repeats the upload with the
  /// same request and stream. A second clash is not caught and propagates.
  /// </summary>
  private async Task<BoxFile> HandleStreamUpload(
    IBoxClient userClient,
    BoxFileRequest uploadFileRequest,
    Stream tempStream,
    BoxFileUploadInformation boxFileUploadInformation,
    CancellationToken cancellationToken)
  {
    BoxFile uploadResult;
    try
    {
      uploadResult = await _boxFileOperationsRequestsFactory.UploadItem(userClient, uploadFileRequest, tempStream)
        .Execute(cancellationToken)
        .ConfigureAwait(false);
    }
    catch (BoxFileAlreadyExistsException)
    {
      await DeleteFileIfAlreadyExists(userClient, boxFileUploadInformation, cancellationToken)
        .ConfigureAwait(false);

      uploadResult = await _boxFileOperationsRequestsFactory.UploadItem(userClient, uploadFileRequest, tempStream)
        .Execute(cancellationToken)
        .ConfigureAwait(false);

      // The replacement is logged only after the second upload succeeds.
      LogFileReplaced(uploadFileRequest);
    }

    return uploadResult;
  }

  /// <summary>
  /// Looks up a file with the upload's name in the parent folder, page by page, and deletes it
  /// through DeleteFileHook. If nothing matches, it returns without deleting anything and the
  /// caller still retries the upload.
  /// </summary>
  private async Task DeleteFileIfAlreadyExists(
    IBoxClient userClient,
    BoxFileUploadInformation boxFileUploadInformation,
    CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();

    var fileName = boxFileUploadInformation.FileName;
    var parentFolderId = boxFileUploadInformation.ParentId;

    BoxItem? file = null;

    try
    {
      await foreach (var items in _boxItemsRequests.GetFolderItems(userClient, parentFolderId, _boxItemRequestFields,
                       ItemsRequestLimit, cancellationToken))
      {
        // The match is ordinal and case-sensitive, and it skips folders with the same name.
        // SingleOrDefault throws if a single page holds two matching items.
        file = items.SingleOrDefault(e =>
          string.Equals(e.Name, fileName) && string.Equals(e.Type, "file"));
        if (file is not null)
        {
          // Stops paging at the first page that contains a match.
          break;
        }
      }

      if (file is null)
      {
        return;
      }
    }
    catch (BoxItemsRequestException e)
    {
      // Listing failures are logged without the exception and rethrown as an upload failure.
      ServiceLogger.LogError(LoggerName.File,
        "An error occurred during the request of deleting existent file");
      throw new FileUploadException("An error occurred during the request of deleting existent file", e);
    }

    try
    {
      // Reuses the full delete path, which builds its own admin and user clients and also purges
      // the file. Any delete failure becomes a FileUploadException.
      await DeleteFileHook(new BoxFileDeleteInformation
        {
          FileSource = new BoxFileSource
          {
            FileId = file.Id,
            ParentId = parentFolderId
          },
          UserId = boxFileUploadInformation.UserId,
          StorageCredentials = boxFileUploadInformation.Storage.StorageCredentials
        }, cancellationToken)
        .ConfigureAwait(false);
    }
    catch (FileDeleteException e)
    {
      throw new FileUploadException("Unable to delete existent file", e);
    }
  }

  /// <summary>
  /// Builds the result from the uploaded Box file. The SHA1 serves as the Etag, and a missing
  /// modified time becomes DateTimeHelper.MinValueUtc. The owner's email address and user name both
  /// come from the creator's login.
  /// </summary>
  private static UploadFileResult GetUploadResult(BoxFile boxFile)
  {
    var uploadFileResult = new UploadFileResult
    {
      Etag = boxFile.Sha1,
      Path = boxFile.GetFullPath(),
      LastModifiedTime = boxFile.ModifiedAt ?? DateTimeHelper.MinValueUtc,
      FileOwner = new FileOwner
      {
        UserId = boxFile.CreatedBy.Id,
        EmailAddress = boxFile.CreatedBy.Login,
        FullName = boxFile.CreatedBy.Name,
        UserName = boxFile.CreatedBy.Login
      },
      FileSource = new BoxFileSource
      {
        FileId = boxFile.Id,
        ParentId = boxFile.GetParentId()
      }
    };

    return uploadFileResult;
  }

  private static void LogFileReplaced(BoxFileRequest uploadFileRequest)
  {
    ServiceLogger.Log(LoggerName.FileOperations, "Box file " + uploadFileRequest.Name +
                                                 " was replaced in folder with ID " + uploadFileRequest.Parent.Id);
  }

  protected override async Task DeleteFileHook(
    FileDeleteInformation fileDeleteInformation,
    CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();

    // Cast before the try so the catch block can put the file ID in its message.
    var boxFileSource = (BoxFileSource)fileDeleteInformation.FileSource;

    try
    {
      var adminBoxClient = await _boxClientFactory
        .CreateAdminClient((BoxCredentials)fileDeleteInformation.StorageCredentials, cancellationToken)
        .ConfigureAwait(false);

      var userClient = await _boxClientFactory
        .CreateUserClient(((BoxFileDeleteInformation)fileDeleteInformation).UserId, adminBoxClient, cancellationToken)
        .ConfigureAwait(false);

      var result = await _boxFileOperationsRequestsFactory.DeleteItem(userClient, boxFileSource.FileId)
        .Execute(cancellationToken)
        .ConfigureAwait(false);

      // A null result counts as success, and only an explicit IsDeleted of false throws. That
      // FileDeleteException is not an SDK exception, so the catch below does not wrap it again.
      if (result?.IsDeleted is false)
      {
        var message = "Unable to delete file with ID " + boxFileSource.FileId;
        ServiceLogger.LogError(LoggerName.File, message);

        throw new FileDeleteException(message);
      }

      // Purges the deleted file right after a successful delete.
      await PurgeDeletedFile(userClient, boxFileSource.FileId, cancellationToken).ConfigureAwait(false);
    }
    catch (BoxSdkRequestException ex)
    {
      var exceptionMessage = "Failed to delete file with ID " + boxFileSource.FileId + " from Box";
      ServiceLogger.LogException(LoggerName.File, exceptionMessage, ex, LogLevel.High);
      throw new FileDeleteException(exceptionMessage, ex);
    }
  }

  private async Task PurgeDeletedFile(IBoxClient userClient, string fileId, CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();

    var result = await _boxFileOperationsRequestsFactory.PurgeItem(userClient, fileId)
      .Execute(cancellationToken)
      .ConfigureAwait(false);

    // A failed purge is only logged; the delete is still reported as done.
    if (result?.IsDeleted is false)
    {
      ServiceLogger.LogError(LoggerName.File, "Unable to purge file " + fileId);
    }
  }

  protected override async Task<RenameFileResult> RenameFileHook(
    FileRenameInformation fileRenameInformation,
    CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();

    // Storage name passed to GetFileRenameException for both the null-response and SDK-failure
    // cases.
    const string storageTypeMessage = "Box";

    try
    {
      var adminBoxClient = await _boxClientFactory
        .CreateAdminClient((BoxCredentials)fileRenameInformation.StorageCredentials, cancellationToken)
        .ConfigureAwait(false);

      var userClient = await _boxClientFactory
        .CreateUserClient(((BoxFileRenameInformation)fileRenameInformation).UserId, adminBoxClient,
          cancellationToken)
        .ConfigureAwait(false);

      var boxFileSource = (BoxFileSource)fileRenameInformation.FileSource;
      // The request carries only the file ID and the new name, so the parent folder is left
      // unchanged.
      var updateItemRequest = new BoxFileRequest
      {
        Id = boxFileSource.FileId,
        Name = fileRenameInformation.NewFileName
      };

      var updatedFileInformation = await _boxFileOperationsRequestsFactory
        .UpdateItemInformation(userClient, updateItemRequest)
        .Execute(cancellationToken)
        .ConfigureAwait(false);

      // A null response is reported as a rename failure with no inner exception.
      var boxFile = updatedFileInformation ??
                    throw GetFileRenameException(fileRenameInformation, storageTypeMessage, null);

      // Only Etag, path and modified time are set; a missing modified time becomes
      // DateTimeHelper.MinValueUtc.
      return new BoxRenameFileResult()
      {
        Etag = boxFile.Sha1,
        Path = boxFile.GetFullPath(),
        LastModifiedTime = boxFile.ModifiedAt ?? DateTimeHelper.MinValueUtc
      };
    }
    catch (BoxSdkRequestException ex)
    {
      ServiceLogger.LogError(LoggerName.FileOperations,
        "Failed to rename file " + fileRenameInformation.OldFileName + " to " + fileRenameInformation.NewFileName);
      throw GetFileRenameException(fileRenameInformation, storageTypeMessage, ex);
    }
  }

  protected override async Task CopyFileMetadataHook(
    CopyFileMetadataInformation copyFileMetadataInformation,
    CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();

    var copyBoxFileMetadataInformation = (CopyBoxFileMetadataInformation)copyFileMetadataInformation;
    try
    {
      // Source and destination can use different credentials and users, so two admin clients and
      // two user clients are built, even when both sides are the same account.
      var adminBoxClient = await _boxClientFactory
        .CreateAdminClient(copyBoxFileMetadataInformation.SourceStorageCredentials, cancellationToken)
        .ConfigureAwait(false);

      var sourceUserClient = await _boxClientFactory
        .CreateUserClient(copyBoxFileMetadataInformation.SourceUserId, adminBoxClient, cancellationToken)
        .ConfigureAwait(false);

      var adminFileBoxClient = await _boxClientFactory
        .CreateAdminClient(copyBoxFileMetadataInformation.DestinationStorageCredentials, cancellationToken)
        .ConfigureAwait(false);

      var destinationUserClient = await _boxClientFactory
        .CreateUserClient(copyBoxFileMetadataInformation.DestinationUserId, adminFileBoxClient, cancellationToken)
        .ConfigureAwait(false);

      await _boxMetadataCloner.CopyBoxMetadata(sourceUserClient, destinationUserClient,
          copyBoxFileMetadataInformation.SourceFileId, copyBoxFileMetadataInformation.DestinationFileId,
          cancellationToken)
        .ConfigureAwait(false);
    }
    catch (BoxSdkRequestException e)
    {
      // Only SDK failures are wrapped, and they are not logged here. Exceptions of other types
      // thrown by the cloner, such as BoxMetadataClonerException, propagate unchanged.
      throw new CopyFileMetadataException("Failed to copy file metadata from file with ID " +
                                          copyBoxFileMetadataInformation.SourceFileId + " to file with ID " +
                                          copyBoxFileMetadataInformation.DestinationFileId, e);
    }
  }
}
